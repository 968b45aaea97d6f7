/*
 * Shows a progress bar and message that are driven by "ProgressBar" messages published by the
 * page's LoadingPageModel, and resizes its content container to suit the page size. The
 * subscription made in the constructor delivers a value and text pair to OnProgressCallback, which
 * updates the label and animates the bar. Tapping hands the page to App.ResetOnTapped.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class LoadingPage : BasePage
    {
        public LoadingPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            InitializeComponent();

            // BindingContext is read after InitializeComponent and used as the sender filter, so
            // only messages from this page's own model reach the callback; a context of another
            // type throws an invalid cast here.
            MessagingCenter.Subscribe<LoadingPageModel, System.Tuple<double, string>>(
                this,
                "ProgressBar",
                OnProgressCallback,
                (LoadingPageModel)BindingContext);
        }

        /// <summary>
        /// The tuple carries the bar value first and the message second.
        /// </summary>
        private async void OnProgressCallback(LoadingPageModel arg1, System.Tuple<double, string> arg2)
        {
            var progress = arg2.Item1;
            var progressText = arg2.Item2;

            ProgressMessage.Text = progressText;

            // The label changes at once, while the bar glides to the new value over 250 ms at
            // constant speed.
            await MainProgressBar.ProgressTo(progress, 250, Easing.Linear);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The large-screen test runs before any orientation check, so a 1024 by 768 tablet in
            // either orientation gets a centred 500-wide container with 40 bottom padding.
            if (width > 500 && height > 500)
            {
                //Limit it to 500 wide in the center of the page
                this.DeviceResponsiveContainer.Padding = new Thickness(0, 0, 0, 40);
                this.DeviceResponsiveContainer.HorizontalOptions = LayoutOptions.Center;
                this.DeviceResponsiveContainer.WidthRequest = 500;
            }
            else if (height > width)
            {
                //Orientation PORTRAIT
                this.DeviceResponsiveContainer.Padding = new Thickness(16, 0, 16, 60);
                this.DeviceResponsiveContainer.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
            else
            {
                //Orientation LANDSCAPE
                this.DeviceResponsiveContainer.Padding = new Thickness(40, 16, 40, 16);
                this.DeviceResponsiveContainer.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }

            // Container changes are made before the base call, so that layout pass already uses
            // them.
            base.OnSizeAllocated(width, height);
        }

        private async void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            await App.ResetOnTapped(this);
        }
    }
}
