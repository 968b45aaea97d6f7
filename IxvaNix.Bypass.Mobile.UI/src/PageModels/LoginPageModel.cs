/*
 * Runs the login screen. It keeps the typed User, exposes commands the view binds to, and on login
 * trims and validates the input, authenticates through the authentication service, and saves two
 * global settings. It then re-registers the multiple device service and swaps the root navigation
 * to the landing page or to vehicle selection, depending on the assigned vehicle. Init seeds the
 * username, and each time the page appears the password is cleared, the version label is refreshed
 * and the busy flag is reset. The login and need-account commands can run only while IsBusy is
 * false, and tapping the version label five times opens the about view.
 */
using FreshMvvm;
using System;
using System.Linq;
using FluentValidation;
using System.Threading.Tasks;
using Xamarin.Forms;
using Serilog;
using Rg.Plugins.Popup.Extensions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Plugin.DeviceInfo;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.UI.Pages;
using IxvaNix.Bypass.Mobile.Core.Security;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Login page model.
    /// </summary>
    public class LoginPageModel : BasePageModel
    {
        /// <summary>
        /// Most services come from the shared core services or from the constructor; _navigation is
        /// used only to close a popup in OnPopUpClick.
        /// </summary>
        private IAppSettingsService _appSettingsService;
        private IAuthenticationService _authenticationService;
        private IValidationService _validationService;
        private readonly IEULAAckUIService _eulaAckUiService;
        private INavigation _navigation; 
        private readonly IAppVersionService appVersionService;

        private Command loginCommand;

        /// <summary>
        /// Gets or sets the login command.
        /// </summary>
        public Command LoginCommand
        {
            get => loginCommand;
            set
            {
                // Each setter uses object.Equals, so assigning the instance already held raises no
                // PropertyChanged; the same guard appears on every property below.
                if (object.Equals(loginCommand, value))
                    return;

                loginCommand = value;
                RaisePropertyChanged(nameof(LoginCommand));
            }
        }

        private Command needAccountCommand;

        /// <summary>
        /// Gets or sets the need account command.
        /// </summary>
        public Command NeedAccountCommand
        {
            get => needAccountCommand;
            set
            {
                if (object.Equals(needAccountCommand, value))
                    return;

                needAccountCommand = value;
                RaisePropertyChanged(nameof(NeedAccountCommand));
            }
        }

        private Command forgotPasswordCommand;

        /// <summary>
        /// Gets or sets the forgot password command.
        /// </summary>
        public Command ForgotPasswordCommand
        {
            get => forgotPasswordCommand;
            set
            {
                if (object.Equals(forgotPasswordCommand, value))
                    return;

                forgotPasswordCommand = value;
                RaisePropertyChanged(nameof(ForgotPasswordCommand));
            }
        }

        private Command versionTappedCommand;

        /// <summary>
        /// Gets or sets the version tapped command.
        /// </summary>
        public Command VersionTappedCommand
        {
            get => versionTappedCommand;
            set
            {
                if (object.Equals(versionTappedCommand, value))
                    return;

                versionTappedCommand = value;
                RaisePropertyChanged(nameof(VersionTappedCommand));
            }
        }

        private Command showHideCommand;

        /// <summary>
        /// Gets or sets the show hide command.
        /// </summary>
        public Command ShowHideCommand
        {
            get => showHideCommand;
            set
            {
                if (object.Equals(showHideCommand, value))
                    return;

                showHideCommand = value;
                RaisePropertyChanged(nameof(ShowHideCommand));
            }
        }

        private Command popUpClickCommand;

        /// <summary>
        /// Gets or sets the pop up click command.
        /// </summary>
        public Command PopUpClickCommand
        {
            get => popUpClickCommand;
            set
            {
                if (object.Equals(popUpClickCommand, value))
                    return;

                popUpClickCommand = value;
                RaisePropertyChanged(nameof(PopUpClickCommand));
            }
        }

        private Command linkToTspCommand;

        /// <summary>
        /// Gets or sets the link to tsp command.
        /// </summary>
        public Command LinkToTspCommand
        {
            get => linkToTspCommand;
            set
            {
                if (object.Equals(linkToTspCommand, value))
                    return;

                linkToTspCommand = value;
                RaisePropertyChanged(nameof(LinkToTspCommand));
            }
        }

        private User user;

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        public User User
        {
            get => user;
            set
            {
                if (object.Equals(user, value))
                    return;

                user = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Starts true; OnShowHidePassword flips it only once a password has been typed.
        /// </summary>
        private bool showPassword = true;
        private readonly INotificationScheduler _scheduler;
        private readonly ICodeValidationService _codeValidationService;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:IxvaNix.Bypass.Mobile.UI.PageModels.LoginPageModel"/> show password.
        /// </summary>
        /// <value><c>true</c> if show password; otherwise, <c>false</c>.</value>
        public bool ShowPassword
        {
            get => showPassword;
            set
            {
                if (showPassword == value)
                    return;

                showPassword = value;
                RaisePropertyChanged(nameof(ShowPassword));
            }
        }

        private Prompt prompt;

        /// <summary>
        /// Gets or sets the prompt.
        /// </summary>
        public Prompt Prompt
        {
            get => prompt;
            set
            {
                if (object.Equals(prompt, value))
                    return;

                prompt = value;
                RaisePropertyChanged(nameof(Prompt));
            }
        }

        private string code;

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code
        {
            get => code;
            set
            {
                // The ordinal comparison treats two nulls as equal, so setting null again raises
                // no change.
                if (string.Equals(code, value, StringComparison.Ordinal))
                    return;

                code = value;
                RaisePropertyChanged(nameof(Code));
            }
        }

        private string appVersionInfo;
        /// <summary>
        /// Gets or sets the app version info.
        /// </summary>
        /// <value>The app version info.</value>
        public string AppVersionInfo
        {
            get => appVersionInfo;
            set
            {
                if (string.Equals(appVersionInfo, value, StringComparison.Ordinal))
                    return;
                appVersionInfo = value;
                RaisePropertyChanged(nameof(AppVersionInfo));
            }
        }

        /// <summary>
        /// Counts taps on the version label; ShowSystemInfoPage resets it to 0 when it reaches 5.
        /// </summary>
        private int versionTapCount;

        /// <summary>
        /// Gets or sets the version tap count.
        /// </summary>
        public int VersionTapCount
        {
            get => versionTapCount;
            set
            {
                if (versionTapCount == value)
                    return;
                versionTapCount = value;
                RaisePropertyChanged(nameof(VersionTapCount));
            }
        }

        /// <summary>
        /// Only LoginCommand and NeedAccountCommand get a can-execute check, which is !IsBusy; the
        /// other commands always run. VersionTappedCommand is synchronous, and the rest wrap async
        /// handlers.
        /// </summary>
        public LoginPageModel(ICoreServices coreServices, IValidationService validationService,
            IEULAAckUIService eulaAckUIService, INotificationScheduler notificatonScheduler, INavigation navigation, IAppVersionService appVersionService,
            ICodeValidationService codeValidationService) : base(coreServices, notificatonScheduler)
        {
            _scheduler = notificatonScheduler;
            _appSettingsService = _coreServices.AppSettingsService;
            _eulaAckUiService = eulaAckUIService;
            _authenticationService = _coreServices.AuthenticationService;
            _validationService = validationService;
            _navigation = navigation;
            this.appVersionService = appVersionService;
            _codeValidationService = codeValidationService;
            LoginCommand = new Command(async() => { await OnLogin(); }, () => { return !IsBusy; });
            NeedAccountCommand = new Command(async() => { await OnDonotHaveAccount(); }, () => { return !IsBusy; });
            ForgotPasswordCommand = new Command(async () => { await OnForgotPassword(); });
            ShowHideCommand = new Command(async () => { await OnShowHidePassword(); });
            PopUpClickCommand = new Command(async() => { await OnPopUpClick(); });
            LinkToTspCommand = new Command(async () => { await NavigateToTspLink(); });
            VersionTappedCommand = new Command(() => ShowSystemInfoPage());
        }


        /// <summary>
        /// When initData is given it must be a LoginParameters, or the cast throws. Otherwise the
        /// last saved username is read synchronously through AsyncHelper.RunSync. If that setting
        /// does not exist, the null-conditional leaves the username null.
        /// </summary>
        public override void Init(object initData)
        {
            var loginParams = new LoginParameters();

            if(initData != null)
            {
                loginParams = (LoginParameters)initData;
            } else
            {
                loginParams.LastLoginUsername = AsyncHelper.RunSync(() => _appSettingsService.GetGlobalSetting("LastLoginUsername"))?.Value;
            }

            // A fresh User is made on every Init, so nothing typed in an earlier visit carries
            // over; it starts with the last username.
            User = new User { Username = loginParams.LastLoginUsername };
            // Runs after User is set, so User is already set when the base Init runs.
            base.Init(initData);
        }

        /// <summary>
        /// Inits the when has view.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // PopulateBuildVersionInfo is started but not awaited here, so the version label can
            // update after the busy flag has been cleared.
            base.ViewIsAppearing(sender, e);
            // Clears the password each time the page comes back into view. Init must have set User
            // first, since this line dereferences it.
            User.Password = null;
            PopulateBuildVersionInfo();
            SetBusyFlag(false);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Clears the login container and blocks on the assigned-vehicle lookup. It opens the
        /// landing page only when the plate and the base state are both non-blank; for example,
        /// plate "ABC123" with a blank base state goes to vehicle selection. Both branches register
        /// the container as "MainNavigation", the name SwitchOutRootNavigation then switches to.
        /// The EULA check starts only after the root has been swapped.
        /// </summary>
        private async void GoToHomePage()
        {
            // Reset navgation in app
            App.LoginNavigationContainer = null;

            var vehicle = AsyncHelper.RunSync(() => _coreServices.VehicleService.GetAssigned());
            if (!string.IsNullOrWhiteSpace(vehicle?.LicensePlate) && !string.IsNullOrWhiteSpace(vehicle?.BaseState))
            {
                App.MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LandingPageModel>(), "MainNavigation");
                ((NavigationPage)App.MainNavigationContainer).BarBackgroundColor = Color.FromHex("#1F252C");
                ((NavigationPage)App.MainNavigationContainer).BarTextColor = Color.White;
            }
            else
            {
                App.MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<SelectVehiclePageModel>(), "MainNavigation");
                ((NavigationPage)App.MainNavigationContainer).BarBackgroundColor = Color.FromHex("#1F252C");
                ((NavigationPage)App.MainNavigationContainer).BarTextColor = Color.White;
            }

            CoreMethods.SwitchOutRootNavigation("MainNavigation");
            await _eulaAckUiService.CheckForEulaAcceptance();
        }

        /// <summary>
        /// PromptPageModel closes itself through App.MainNavigationContainer, so this popup has to
        /// be pushed on that same container. When none exists yet, as before any login, one is
        /// built on a new login page model just to host the popup.
        /// </summary>
        private async Task OnDonotHaveAccount()
        {
            IsBusy = true;
            var promptPageModel = new PromptPageModel() { Prompt = new Prompt() { Title = "Don't Have an Account?", SubTitle = "Don't have an account or forgot your password?\nContact your Fleet Administrator.\n\nTo Enroll in the IxvaNix Mobile service call 1-800-555-0100 (800-555-0100).", Text = "OK" } };
            if (App.MainNavigationContainer == null)
            {
                App.MainNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LoginPageModel>(), "MainNavigation");
            }
            await App.MainNavigationContainer.Navigation.PushPopupAsync(new Pages.PromptPage(promptPageModel), false);
            IsBusy = false;
        }

        /// <summary>
        /// Opens the password-reset page outside the app. The bool from TryOpenAsync is ignored,
        /// and IsBusy is reset once the launch call returns.
        /// </summary>
        private async Task OnForgotPassword()
        {
            IsBusy = true;
            await Xamarin.Essentials.Launcher.TryOpenAsync(new Uri("https://mobile-identity.example/Recovery/ResetRequest"));
            IsBusy = false;
        }

        /// <summary>
        /// Does nothing while the password is null or empty. It returns an already completed task
        /// so it fits the async command lambda.
        /// </summary>
        private Task OnShowHidePassword()
        {
            if (!string.IsNullOrEmpty(User.Password))
                ShowPassword = !ShowPassword;
            return Task.FromResult(0);
        }

        private async Task OnPopUpClick()
        {
            await _navigation.PopPopupAsync(true);
        }

        /// <summary>
        /// Clears the previous error, then signs out of the TSP integration on every attempt,
        /// whatever the connectivity or the input. One of three outcomes sets ErrorMessage:
        /// offline, failed validation or failed authentication. HasError and the busy flag are
        /// settled at the end.
        /// </summary>
        private async Task OnLogin()
        {
            ErrorMessage = null;
            HasError = false;

            await FreshIOC.Container.Resolve<ITSPIntegrationService>().Signout();

            // Connectivity is checked before any validation or network call; when offline, only
            // the internet-unavailable message is set.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                // The trimmed values are written back to User, so validation, authentication and
                // the bound fields all see the trimmed text.
                User.Username = User.Username?.Trim();
                User.Password = User.Password?.Trim();

                var validationResult = await _validationService.Validate(User);

                if (validationResult.IsValid)
                {
                  
                    // The busy flag is set only after validation passes, so invalid input never
                    // shows the busy state.
                    SetBusyFlag(true);

                    var result = await _authenticationService.Authenticate(User.Username, User.Password);

                    if (result.IsAuthenticated)
                    {

                        //reset navigation in app when navigate to new user
                        App.LoginNavigationContainer = null;

                        // Reset these values in case the last integration started over OBU
                        await _appSettingsService.SaveGlobalSetting("RefreshTokenRevoked",
                                                                DateTime.UtcNow.ToString());
                        // Resets the telematics provider to None, so the new session starts
                        // without one.
                        await _appSettingsService.SaveGlobalSetting("TelematicsProvider",
                                                                Core.Models.Enums.TelematicsProvider.None.ToString());

                        // Unregistering first lets the interface be registered again, this time to
                        // the instance the container resolves for the concrete
                        // MultipleDeviceService.
                        FreshIOC.Container.Unregister<IMultipleDeviceService>();
                        FreshIOC.Container.Register<IMultipleDeviceService>(FreshIOC.Container.Resolve<Core.Implementation.Services.MultipleDeviceService>());

                        // Navigate User
                        GoToHomePage();
                    }
                    else
                    {
                        ErrorMessage = result.ErrorMessage;
                    }
                }
                else
                {
                    // Each validation error becomes one line; two failed rules give a two-line
                    // message.
                    var errors = validationResult.Errors.Select(vr => vr.ErrorMessage).ToArray();
                    ErrorMessage = string.Join(Environment.NewLine, errors);
                }
            }
            else
            {
                ErrorMessage = Core.Resources.AppResources.Internet_Not_Available;
            }

            // After a successful login ErrorMessage is still null from the start of the method, so
            // HasError ends false.
            HasError = !string.IsNullOrEmpty(ErrorMessage);
            SetBusyFlag(false);
        }

        private async Task NavigateToTspLink()
        {
            // The next connect modal is usually prompted from a slideout which requires a list
            // of telematics providers which takes time to load. In this login case, there is no
            // slideout, so skip it by setting the selected provider name early.
            await _appSettingsService.SaveGlobalSetting("TelematicsSelectedProviderName",
                                                        "SKIP_DIALOG");

            // Pushed on the current navigation stack only after the skip setting above has been
            // saved.
            await CoreMethods.PushPageModel<TspConnectPromptPageModel>();
        }

        /// <summary>
        /// Pushes the code-entry popup on App.LoginNavigationContainer, which must not be null; a
        /// successful login sets it to null.
        /// </summary>
        public async Task LoginWithCode()
        {
            var enterCodeModel = new CodeEnterPage(_coreServices, _scheduler);

            await App.LoginNavigationContainer.Navigation.PushPopupAsync(enterCodeModel, false);
        }

        /// <summary>
        /// Closes the top popup on the login container, resolves the error page model with
        /// errorType as its init data, and makes it the new root.
        /// </summary>
        private async Task NavigateToError(Core.Models.Enums.TelematicsIntegrationErrorType errorType)
        {
            await App.LoginNavigationContainer.Navigation.PopPopupAsync(true);
            var errorModel = FreshPageModelResolver.ResolvePageModel<TelematicsIntegrationErrorPageModel>(errorType);
            ChangeRootNavigation(errorModel, "MainNavigation");
        }

        /// <summary>
        /// Wraps the page in a new container under navigationPageName, styles the bar, and switches
        /// the root to it. The name must match for SwitchOutRootNavigation to find the container.
        /// </summary>
        private void ChangeRootNavigation(Page page, string navigationPageName)
        {
            // Reset navgation in app
            App.MainNavigationContainer = new FreshNavigationContainer(page, navigationPageName);
            ((NavigationPage)App.MainNavigationContainer).BarBackgroundColor = Color.FromHex("#1F252C");
            ((NavigationPage)App.MainNavigationContainer).BarTextColor = Color.White;
            CoreMethods.SwitchOutRootNavigation(navigationPageName);
        }

        /// <summary>
        /// Falls back to "1.0" when the version lookup throws and logs the error. For example,
        /// version "2.3" with build "45" gives "v2.3.45".
        /// </summary>
        private async Task PopulateBuildVersionInfo()
        {
            var build = CrossDeviceInfo.Current.AppBuild;
            var appStoreVersion = "1.0";
            try
            {
                appStoreVersion = await appVersionService.GetCurrentAppVersion();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting app store version");
            }
            AppVersionInfo = $"v{appStoreVersion}.{build}";
        }

        /// <summary>
        /// On the fifth tap it runs ShowAboutCommand and resets the count to 0, so taps six through
        /// ten open it again.
        /// </summary>
        private void ShowSystemInfoPage()
        {
            VersionTapCount++;
            if (VersionTapCount == 5)
            {
                ShowAboutCommand.Execute(null);
                VersionTapCount = 0;
            }
        }
    }
}
