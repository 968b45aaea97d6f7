/*
 * An Entry subclass that adds a bindable BorderColor, black by default, whose setter skips
 * unchanged values before storing and notifying.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    public class LineEntry : Entry
    {
        /// <summary>
        /// Registered under the literal name "BorderColor", which must stay equal to the property
        /// name for bindings and styles to resolve it.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(
                "BorderColor",
                typeof(Color),
                typeof(LineEntry), Color.Black,
                BindingMode.OneWay
            );

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                if (BorderColor == value)
                {
                    return;
                }

                SetValue(BorderColorProperty, value);
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public LineEntry()
        {
        }
    }
}
