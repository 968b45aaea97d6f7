/*
 * Sizes the alert page's main image canvas each time the page gets a new size, leaving room below
 * it for the rest of the layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using FFImageLoading.Svg.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class AlertPage : OrientationAwareBasePage
    {
        private const double MaxCanvasSize = 800;

        public AlertPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// The height request is the page height minus a bottom reserve, capped at 800 and at width
        /// minus 40. The reserve is 300 by default, 200 on Android phones and 180 on other phones.
        /// Example: an Android phone 400 wide and 900 tall gives 900 - 200 = 700, which is under
        /// 800 but capped to 360.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var bottomSpaceSize = 300;

            if (Device.Idiom == TargetIdiom.Phone)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        bottomSpaceSize = 200;
                        break;

                    default:
                        bottomSpaceSize = 180;
                        break;
                }
            }

            var desiredImageSize = height - bottomSpaceSize;

            if (desiredImageSize > MaxCanvasSize)
            {
                desiredImageSize = MaxCanvasSize;
            }

            if (desiredImageSize > width - 40)
            {
                desiredImageSize = width - 40;
            }

            MainImageCanvas.HeightRequest = desiredImageSize;
        }
    }
}
