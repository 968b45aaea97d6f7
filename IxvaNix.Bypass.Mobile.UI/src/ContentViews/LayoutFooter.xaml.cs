/*
 * Code-behind for a footer content view that exposes one bindable string, ErrorText, whose value
 * lives in ErrorTextProperty with an empty default and two-way default binding; the constructor
 * loads the markup through InitializeComponent.
 */
using System;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.ContentViews
{
    public partial class LayoutFooter : ContentView
    {
        public static BindableProperty ErrorTextProperty =
            BindableProperty.Create(
                propertyName: nameof(ErrorText),
                returnType: typeof(string),
                declaringType: typeof(LayoutFooter),
                defaultValue: "",
                defaultBindingMode: BindingMode.TwoWay
            );

        public LayoutFooter()
        {
            InitializeComponent();
        }

        public string ErrorText
        {
            get => (string) GetValue(ErrorTextProperty);
            set
            {
                // Ordinal comparison skips the store and the extra change notification when the
                // text is unchanged; null compared with null also counts as unchanged.
                if (string.Equals(ErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ErrorTextProperty, value);
                OnPropertyChanged(nameof(ErrorText));
            }
        }
    }
}
