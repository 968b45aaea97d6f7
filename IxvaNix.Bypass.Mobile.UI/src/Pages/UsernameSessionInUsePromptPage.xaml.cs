/*
 * A popup whose bindings read from whatever page model the caller passes in. After each layout
 * pass it shrinks the label and two buttons to the platform's named font sizes, but only on phones
 * whose display density is below 2.7.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class UsernameSessionInUsePromptPage : PopupPage
    {
        /// <summary>
        /// Read once, when the page is constructed, so a later change of display is not picked up.
        /// </summary>
        private readonly double _density = DeviceDisplay.MainDisplayInfo.Density;

        public UsernameSessionInUsePromptPage(object pageModel)
        {
            InitializeComponent();

            BindingContext = pageModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // This is a fix to get the popup text to fit inside the popup.
            if (_density < 2.7 &&
                Device.Idiom == TargetIdiom.Phone)
            {
                // Named sizes are resolved for each control, so the platform picks the actual
                // point size. On other devices the sizes declared in XAML stay as they are.
                Label1.FontSize = Device.GetNamedSize(NamedSize.Medium, Label1);
                Button3.FontSize = Device.GetNamedSize(NamedSize.Small, Button3);
                Button4.FontSize = Device.GetNamedSize(NamedSize.Small, Button4);
            }
        }
    }
}
