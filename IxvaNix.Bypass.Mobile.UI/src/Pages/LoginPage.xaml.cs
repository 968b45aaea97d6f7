/*
 * Code-behind for the login screen. The constructor looks up the named XAML elements once and
 * keeps them in fields. On each size allocation it compares width to height, checks the device
 * idiom and calls one of four layout setters, each of which changes those fields directly. A
 * rotation therefore just reapplies spacing, image height and label alignment. The binding context
 * is cached as a login page model, and a tap handler hands off to the app's reset routine.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class LoginPage : BasePage
    {
        private readonly StackLayout _userEntryElements;
        private readonly StackLayout _imageStackLayout;
        private readonly Grid _loginForm;
        private Grid _mainParentGrid;
        private readonly Label _forgotPasswordButton;
        private readonly Label _noAccountButton;
        private readonly Image _ixvaNixImage;
        private PageModels.LoginPageModel _vm;

        public override bool UseSafeArea => true;

        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // FindByName returns object, so each cast throws if the element with that name has a
            // different type; a missing name leaves the field null.
            _userEntryElements = (StackLayout)FindByName("UserEntryLayout");
            _imageStackLayout = (StackLayout)FindByName("ImageStackLayout");
            _forgotPasswordButton = (Label)FindByName("ForgotPasswordButton");
            _noAccountButton = (Label)FindByName("NoAccountButton");
            _ixvaNixImage = (Image)FindByName("IxvaNixImage");
            _loginForm = (Grid)FindByName("LoginForm");
            _mainParentGrid = (Grid)FindByName("MainParentGrid");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Width equal to height takes the portrait branch. Idioms other than phone or tablet,
            // such as desktop, get no adjustment at all.
            if (width > height)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    SetLandscapeUiPhone();
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    SetLandscapeUiTablet();
                }

            }
            else
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    SetPortraitUiPhone();
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    SetPortraitUiTablet();
                }

            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as operator yields null when the context is not a login page model, so _vm can
            // be null after any binding change.
            _vm = BindingContext as PageModels.LoginPageModel;
           
        }

        /// <summary>
        /// Phone landscape places the entry fields side by side and shrinks the image to 50 so the
        /// form fits the short height. Portrait restores vertical stacking, an image height of 100
        /// and a row spacing of 24.
        /// </summary>
        private void SetLandscapeUiPhone()
        {
            _userEntryElements.Orientation = StackOrientation.Horizontal;
            _forgotPasswordButton.HorizontalOptions = LayoutOptions.Start;
            _noAccountButton.HorizontalOptions = LayoutOptions.EndAndExpand;
            _ixvaNixImage.HeightRequest = 50;
            _loginForm.RowSpacing = 12;
            _mainParentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
        }
        /// <summary>
        /// The tablet setters change spacing instead of orientation, so the entry layout keeps
        /// whatever orientation it had, such as the one in the XAML.
        /// </summary>
        private void SetLandscapeUiTablet()
        {
            _loginForm.RowSpacing = 12;
            _userEntryElements.Spacing = 12;
            _ixvaNixImage.HeightRequest = 75;
            _forgotPasswordButton.HorizontalOptions = LayoutOptions.Start;
            _noAccountButton.HorizontalOptions = LayoutOptions.EndAndExpand;
        }
        private void SetPortraitUiPhone()
        {
            _userEntryElements.Orientation = StackOrientation.Vertical;
            _forgotPasswordButton.HorizontalOptions = LayoutOptions.Center;
            _noAccountButton.HorizontalOptions = LayoutOptions.Center;
            _ixvaNixImage.HeightRequest = 100;
            _loginForm.RowSpacing = 24;
            _mainParentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
        }
        private void SetPortraitUiTablet()
        {
            _loginForm.RowSpacing = 24;
            _userEntryElements.Spacing = 24;
            _ixvaNixImage.HeightRequest = 100;
            _forgotPasswordButton.HorizontalOptions = LayoutOptions.Start;
            _noAccountButton.HorizontalOptions = LayoutOptions.EndAndExpand;

        }

        /// <summary>
        /// Wired to a tap gesture in the XAML. It awaits the app-level reset and passes this page.
        /// </summary>
        async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            await App.ResetOnTapped(this);
        }
    }
}
