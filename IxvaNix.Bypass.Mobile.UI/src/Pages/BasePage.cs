using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Windows;
using System.Collections.Generic;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Serilog;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core;


using System.Linq;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    /// <summary>
    /// The base class for all content pages.
    /// </summary>
    public class BasePage : ContentPage
    {

        
        /// <summary>
        /// The i os more options command
        /// </summary>
        protected ICommand IosMoreOptionsCommand;

        /// <summary>
        /// Hides the toolbar.
        /// </summary>
        /// <value><c>true</c> if [hide toolbar]; otherwise, <c>false</c>.</value>
        protected bool HideToolbar
        {
            get => _hideToolbar;
            set
            {
                // An unchanged value returns early and raises no change notification.
                if (_hideToolbar == value)
                    return;

                _hideToolbar = value;
                OnPropertyChanged(nameof(HideToolbar));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating if iOS page should inset content under the iPhone X notch
        /// </summary>
        public virtual bool UseSafeArea => false;

        /// <summary>
        /// The error text property
        /// </summary>
        public static BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText),
            typeof(string),
            typeof(BasePage),
            default(string),
            BindingMode.OneWay);

        /// <summary>
        /// The is error message visible property
        /// </summary>
        public static BindableProperty IsErrorMessageVisibleProperty = BindableProperty.Create(
            nameof(IsErrorMessageVisible),
            typeof(bool),
            typeof(BasePage),
            false,
            BindingMode.OneWay);

        /// <summary>
        /// The is loading visible property
        /// </summary>
        public static BindableProperty IsLoadingVisibleProperty = BindableProperty.Create(
            nameof(IsLoadingVisible),
            typeof(bool),
            typeof(BasePage),
            false,
            BindingMode.OneWay);

        /// <summary>
        /// The error color property
        /// </summary>
        public static BindableProperty ErrorColorProperty = BindableProperty.Create(
            nameof(ErrorColor),
            typeof(Color),
            typeof(BasePage),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// The hide to toolbar
        /// </summary>
        bool _hideToolbar = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePage"/> class
        /// </summary>
        public BasePage()
        {
            // Binding paths are BasePageModel property names resolved against BindingContext, so
            // they only take values once a matching context is set. UseSafeArea is read in this
            // base constructor, before any derived constructor body runs, so an override must not
            // depend on fields the derived class sets.
            this.SetBinding(ErrorTextProperty, nameof(IxvaNix.Bypass.Mobile.UI.PageModels.BasePageModel.ErrorText));
            this.SetBinding(IsErrorMessageVisibleProperty, nameof(IxvaNix.Bypass.Mobile.UI.PageModels.BasePageModel.IsErrorMessageVisible));
            this.SetBinding(ErrorColorProperty, nameof(IxvaNix.Bypass.Mobile.UI.PageModels.BasePageModel.ErrorColor));
            // Used only by the single non-Android toolbar item built in CreateToolbar.
            IosMoreOptionsCommand = new Command(DisplayMoreOptions);

            //Page-level iOS specific to inset content past the notch on an iPhone X.
            On<iOS>().SetUseSafeArea(UseSafeArea);
        }

        /// <summary>
        /// Called when binding context changed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                var viewModel = (BasePageModel)BindingContext;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error On Binding Context Changed");
            }
        }

        /// <summary>
        /// Called when appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // A BindingContext that is not a BasePageModel throws here and is logged by the
                // catch below, so neither the toolbar nor the error colour is applied.
                var viewModel = (BasePageModel)BindingContext;

                // OnAppearing runs on every return to the page, and building only into an empty
                // toolbar avoids duplicate items. HideToolbar is checked only here, so setting it
                // after the items exist does not remove them.
                if (ToolbarItems.Count() == 0 && !HideToolbar)
                {
                    CreateToolbar(viewModel);
                }


                // Applied on each appearance, replacing whatever colour the view model supplied up
                // to this point.
                ErrorColor = Color.FromHex("#F40000");

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unknown error on page appearing");
            }
        }

        /// <summary>
        /// Creates the toolbar.
        /// </summary>
        /// <param name="vm">The vm.</param>
        protected virtual void CreateToolbar(BasePageModel vm)
        {
            // Android lists each action in the secondary overflow menu. Other platforms get one
            // icon that opens an action sheet. The Text values must match the strings in
            // getButtonList and DisplayMoreOptions.
            if (Device.RuntimePlatform == Device.Android)
            {
                var logoutToolBarItem = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.SignOutCommand,
                    Text = "Log Out",

                };

                ToolbarItems.Add(logoutToolBarItem);

                

                var LastDecisionToolBarItem = new ToolbarItem()
                {

                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.LastDecisionCommand,
                    Text = "Last Decision",
                    
                };

                ToolbarItems.Add(LastDecisionToolBarItem);

                var AboutToolBarItem = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowAboutCommand,
                    Text = "System Info",

                };

                ToolbarItems.Add(AboutToolBarItem);

                
                var settingsToolBarItem = new ToolbarItem()
                {

                    Order = ToolbarItemOrder.Secondary,
                    Command = vm.ShowSettingsCommand,
                    Text = "Settings"

                };

                ToolbarItems.Add(settingsToolBarItem);


            }
            else
            {
                var moreOptionsToolBarItem = new ToolbarItem()
                {
                    IconImageSource = "ic_more_vert.png",
                    AutomationId = "More options",
                    Command = IosMoreOptionsCommand
                };

                ToolbarItems.Add(moreOptionsToolBarItem);
            }
        }

        /// <summary>
        /// Displays the more options.
        /// </summary>
        protected async virtual void DisplayMoreOptions(object obj)
        {
            var vm = (BasePageModel)BindingContext;

            var buttonList = getButtonList();

            // obj is the command parameter, and it is passed on unchanged to the chosen view model
            // command.
            var action = await DisplayActionSheet("More options", "Cancel", null, buttonList.ToArray());

            // Matching is on the exact button text from getButtonList, so renaming an entry in
            // only one place disables that option. Cancel or any other result falls to default and
            // does nothing.
            switch (action)
            {
                case "Log Out":
                    vm.SignOutCommand.Execute(obj);
                    break;
                case "Last Decision":
                    vm.LastDecisionCommand.Execute(obj);
                    break;
                case "System Info":
                    vm.ShowAboutCommand.Execute(obj);
                    break;
                case "Settings":
                    vm.ShowSettingsCommand.Execute(obj);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        /// <value>The error text.</value>
        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set
            {
                // An unchanged value returns early, so bindings see no notification. The other
                // bindable setters below follow the same rule.
                if (ErrorText == value)
                    return;

                SetValue(ErrorTextProperty, value);
                OnPropertyChanged(nameof(ErrorText));
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [is error message visible].
        /// </summary>
        /// <value><c>true</c> if [is error message visible]; otherwise, <c>false</c>.</value>
        public bool IsErrorMessageVisible
        {
            get => (bool)GetValue(IsErrorMessageVisibleProperty);
            set
            {
                if (IsErrorMessageVisible == value)
                    return;

                SetValue(IsErrorMessageVisibleProperty, value);
                OnPropertyChanged(nameof(IsErrorMessageVisible));
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [is loading visible].
        /// </summary>
        /// <value><c>true</c> if [is loading visible]; otherwise, <c>false</c>.</value>
        public bool IsLoadingVisible
        {
            get => (bool)GetValue(IsLoadingVisibleProperty);
            set
            {
                if (IsLoadingVisible == value)
                    return;

                SetValue(IsLoadingVisibleProperty, value);
                OnPropertyChanged(nameof(IsLoadingVisible));
            }
        }
        /// <summary>
        /// Gets or sets the color of the error.
        /// </summary>
        /// <value>The color of the error.</value>
        public Color ErrorColor
        {
            get => (Color)GetValue(ErrorColorProperty);
            set
            {
                if (ErrorColor == value)
                    return;

                SetValue(ErrorColorProperty, value);
                OnPropertyChanged(nameof(ErrorColor));
            }
        }


        /// <summary>
        /// CenteredContentBasePage overrides this again and calls through to base before resizing.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Gets the button list.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        private List<string> getButtonList()
        {
            // This order is the order shown in the action sheet.
            var buttons = new List<string>();

            buttons.Add("Log Out");
            buttons.Add("Last Decision");
            buttons.Add("System Info");
            buttons.Add("Settings");

            return buttons;
        }
    }
}
