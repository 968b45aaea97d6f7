/*
 * A WebView subclass with one bindable flag, IsBottomReached, which is false by default and binds
 * two-way by default, so a value set on the control flows back to a bound source without a Mode in
 * the binding.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    public class ScrollingWebView : WebView
    {
        public static BindableProperty IsBottomReachedProperty = BindableProperty.Create(
            propertyName: nameof(IsBottomReached),
            returnType: typeof(bool),
            declaringType: typeof(ScrollingWebView),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay
        );

        public bool IsBottomReached
        {
            get { return (bool) GetValue(IsBottomReachedProperty); }
            set
            {
                // Equal values return early, so no redundant PropertyChanged is raised.
                if (IsBottomReached == value)
                {
                    return;
                }

                SetValue(IsBottomReachedProperty, value);
                OnPropertyChanged(nameof(IsBottomReached));
            }
        }

        public ScrollingWebView()
        {
        }
    }
}
