/*
 * Base page that tells its page model the current idiom and orientation on every size allocation,
 * so bound views can react to layout changes.
 */
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public class OrientationAwareBasePage : BasePage
    {

        public OrientationAwareBasePage()
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            //update BindingContext (PageModel will know status of BasePage)
            var vm = (OrientationAwareBasePageModel)BindingContext;
            var isPortrait = width < height;

            if (vm != null)
            {
                // Any idiom other than phone is treated as a tablet. Because isPortrait needs
                // width strictly less than height, a square size counts as landscape.
                if (Device.Idiom == TargetIdiom.Phone & isPortrait)
                {
                    vm.OrientationType = OrientationType.PhonePortrait;
                }
                else if (Device.Idiom == TargetIdiom.Phone)
                {
                    vm.OrientationType = OrientationType.PhoneLandscape;
                }
                else if (isPortrait)
                {
                    vm.OrientationType = OrientationType.TabletPortrait;
                }
                else
                {
                    vm.OrientationType = OrientationType.TabletLandscape;
                }
            }
            base.OnSizeAllocated(width, height);
        }
    }
}
