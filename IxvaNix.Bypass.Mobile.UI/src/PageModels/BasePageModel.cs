/*
 * Shared base for the app's page models. The constructor takes core services from its arguments,
 * looks up the telematics and busy-indicator services in the container, and subscribes to App
 * messages that refresh the telematics status or force a sign-out. Init hooks connectivity
 * changes, creates the navigation and sign-out commands, and starts the telematics status check
 * without awaiting it. Subclasses call SetBusyFlag, which sets IsBusy and shows or hides the busy
 * service together. ProceedWithSignout signs out of telematics and authentication, resets
 * navigation, unassigns the vehicle and switches the root to the login container. Popping the page
 * removes the connectivity handler and the message subscriptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Resources;
using Serilog;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Shared base for screens. It handles busy state, the connectivity banner, telematics
    /// connection text, navigation commands, the info link and sign-out.
    /// </summary>
    public class BasePageModel : FreshBasePageModel
    {
        /// <summary>
        /// Default navigation bar color. Subclasses or bindings can change it through BarColor.
        /// </summary>
        private Color _barColor = Color.FromHex("#414244") ;
        public Color BarColor
        {
            get => _barColor;
            set
            {
                // Color is a struct, so == compares its components. Assigning an equal color
                // raises no change notification.
                if (_barColor == value)
                    return;
                _barColor = value;
                RaisePropertyChanged("BarColor");
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                // The static string.Equals does an ordinal comparison and allows nulls. Setting
                // null over null is a no-op, but "" over null still counts as a change and
                // notifies.
                if (string.Equals(_title, value))
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
       
        private Color _errorColor;
        public Color ErrorColor
        {
            get => _errorColor;
            set
            {
                if (_errorColor == value)
                    return;
                _errorColor = value;
                RaisePropertyChanged(nameof(ErrorColor));
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                // For strings, == has the same ordinal meaning as string.Equals in the other
                // setters.
                if (_errorMessage == value)
                    return;
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value))
                    return;
                _errorText = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Bound by views to show or hide the connectivity banner. OnConnectivityChanged and
        /// CheckConnection set it together with ErrorText.
        /// </summary>
        private bool _isErrorMessageVisible;

        public bool IsErrorMessageVisible
        {
            get => _isErrorMessageVisible;
            set
            {
                if (_isErrorMessageVisible == value)
                    return;
                _isErrorMessageVisible = value;
                RaisePropertyChanged(nameof(IsErrorMessageVisible));
            }
        }

        /// <summary>
        /// Kept separate from IsErrorMessageVisible. The connectivity handlers here set only the
        /// visibility flag.
        /// </summary>
        private bool _hasError;
        public bool HasError
        {
            get => _hasError;
            set
            {
                if (_hasError == value)
                    return;
                _hasError = value;
                RaisePropertyChanged(nameof(HasError));
            }
        }

        private bool _isTspUser;
        public bool IsTspUser
        {
            get => _isTspUser;
            set
            {
                if (_isTspUser == value)
                    return;
                _isTspUser = value;
                RaisePropertyChanged(nameof(IsTspUser));
            }
        }

        private string _tspConnectedText;
        public string TspConnectedText
        {
            get => _tspConnectedText;
            set
            {
                if (string.Equals(_tspConnectedText, value))
                    return;
                _tspConnectedText = value;
                RaisePropertyChanged(nameof(TspConnectedText));
            }
        }

        private bool _isTspConnected;
        public bool IsTspConnected
        {
            get => _isTspConnected;
            set
            {
                if (_isTspConnected == value)
                    return;
                _isTspConnected = value;
                RaisePropertyChanged(nameof(IsTspConnected));
            }
        }

        private ICommand _proceedSignoutCommand;
        public ICommand ProceedWithSignoutCommand 
        {
            get
            {
                return _proceedSignoutCommand;
            }
            set
            {
                if (object.Equals(_proceedSignoutCommand, value))
                    return;

                _proceedSignoutCommand = value;
                RaisePropertyChanged("ProceedWithSignoutCommand");
            }
        }

        private ICommand _cancelSignoutCommand;
        public ICommand CancelSignoutCommand
        {
            get
            {
                return _cancelSignoutCommand;
            }
            set
            {
                if (object.Equals(_cancelSignoutCommand, value))
                    return;

                _cancelSignoutCommand = value;
                RaisePropertyChanged("CancelSignoutCommand");
            }
        }

        private ICommand _signOutCommand;
        public ICommand SignOutCommand
        {
            get
            {
                return _signOutCommand;
            }
            set
            {
                if (object.Equals(_signOutCommand, value))
                    return;

                _signOutCommand = value;
                RaisePropertyChanged("SignOutCommand");
            }
        }

        private ICommand _uploadVehicleCommand;
        public ICommand UploadVehicleCommand
        {
            get
            {
                return _uploadVehicleCommand;
            }
            set
            {
                if (object.Equals(_uploadVehicleCommand, value))
                    return;

                _uploadVehicleCommand = value;
                RaisePropertyChanged("UploadVehicleCommand");
            }
        }

        private ICommand _lastDecisionCommand;
        public ICommand LastDecisionCommand
        {
            get
            {
                return _lastDecisionCommand;
            }
            set
            {
                if (object.Equals(_lastDecisionCommand, value))
                    return;

                _lastDecisionCommand = value;
                RaisePropertyChanged("LastDecisionCommand");
            }
        }

        private ICommand _showAboutCommand;
        public ICommand ShowAboutCommand
        {
            get
            {
                return _showAboutCommand;
            }
            // The setter is private, so only this class can assign these four commands, and it
            // does so in Init. The other commands have public setters, so a subclass can replace
            // them after calling base.Init.
            private set
            {
                if (object.Equals(_showAboutCommand, value))
                    return;

                _showAboutCommand = value;
                RaisePropertyChanged("ShowAboutCommand");
            }
        }

        private ICommand _showSettingsCommand;
        public ICommand ShowSettingsCommand
        {
            get
            {
                return _showSettingsCommand;
            }
            private set
            {
                if (object.Equals(_showSettingsCommand, value))
                    return;

                _showSettingsCommand = value;
                RaisePropertyChanged("ShowSettingsCommand");
            }
        }

        private ICommand _showAlertSettingsCommand;
        public ICommand ShowAlertSettingsCommand
        {
            get
            {
                return _showAlertSettingsCommand;
            }
            private set
            {
                if (object.Equals(_showAlertSettingsCommand, value))
                    return;

                _showAlertSettingsCommand = value;
                RaisePropertyChanged("ShowAlertSettingsCommand");
            }
        }

        private ICommand _onMoreInfoCmd;
        public ICommand OnMoreInfoCommand
        {
            get
            {
                return _onMoreInfoCmd;
            }
            private set
            {
                if (object.Equals(_onMoreInfoCmd, value))
                    return;

                _onMoreInfoCmd = value;
                RaisePropertyChanged("OnMoreInfoCommand");
            }
        }

        #region Injected Services
        /// <summary>
        /// It is protected so subclasses can reach the shared services. The other injected fields
        /// stay private to this class.
        /// </summary>
        protected ICoreServices _coreServices;
        private readonly INotificationScheduler _notificationScheduler;
        private readonly ITSPIntegrationService _tspIntegrationService;
        private readonly IBusyIndicatorService _busyIndicatorService;
        #endregion
        /// <summary>
        /// The telematics service is resolved from the container directly, so it must be registered
        /// before any page model is built. The busy service uses TryResolve, so it may be null;
        /// SetBusyFlag allows for that.
        /// </summary>
        public BasePageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler)
        {
            _coreServices = coreServices;
            _notificationScheduler = notificatonScheduler;
            _tspIntegrationService = FreshMvvm.FreshIOC.Container.Resolve<ITSPIntegrationService>();
            FreshMvvm.FreshTinyIOCBuiltIn.Current.TryResolve(out _busyIndicatorService);

            // Messages from App refresh the telematics status or force a sign-out on every live
            // page model.
            MessagingCenter.Subscribe<App>(this, "OmniVehicleAssociated", CallCheckTspConnection);

            // Every live page model subscribes, so a single message reaches all of them. The
            // static _signoutRunning flag makes sure only the first handler starts a sign-out.
            MessagingCenter.Subscribe<App>(this, "TSP_SIGNOUT_REQUESTED", TSPSignoutRequested);
            // PagePopped undoes the subscriptions made here and the connectivity handler added in
            // Init.
            base.PageWasPopped += PagePopped;
        }

        /// <summary>
        /// It is static, so it is shared by every instance of every subclass: 0 means no
        /// message-driven sign-out is running, and 1 means one is.
        /// </summary>
        private static int _signoutRunning;

        private void TSPSignoutRequested(App obj)
        {
            // Exchange stores 1 and returns the old value. For example, when two page models get
            // the same message, the first reads 0 and goes on, and the second reads 1 and returns.
            if (Interlocked.Exchange(ref _signoutRunning, 1) == 1)
                return;
            // The task is not awaited, so the handler returns at once. ContinueWith runs whether
            // the sign-out completes, faults or is cancelled, so the flag goes back to 0 in every
            // case. The guard covers only this message path, because the sign-out commands call
            // ProceedWithSignout directly.
            ProceedWithSignout().ContinueWith(t => Interlocked.Exchange(ref _signoutRunning, 0));
        }

        /// <summary>
        /// Unsubscribing happens when the page is popped and again in the finalizer.
        /// </summary>
        ~BasePageModel()
        {
            MessagingCenter.Unsubscribe<App>(this, "OmniVehicleAssociated");
            MessagingCenter.Unsubscribe<App>(this, "TSP_SIGNOUT_REQUESTED");
            // The finalizer detaches the same handlers that PagePopped detaches, so a page model
            // that is never popped still gets cleaned up.
            base.PageWasPopped -= PagePopped;
        }

        private void PagePopped(object sender, EventArgs e)
        {
            Log.ForContext(this.GetType()).Debug("Page popped");
            // Connectivity.ConnectivityChanged is a static event, and its delegate keeps a
            // reference to this page model. Removing it here stops a popped page from updating its
            // banner.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            MessagingCenter.Unsubscribe<App>(this, "OmniVehicleAssociated");
            MessagingCenter.Unsubscribe<App>(this, "TSP_SIGNOUT_REQUESTED");
        }

        /// <summary>
        /// Commands are created here rather than in the constructor. Until Init runs, these command
        /// properties are null.
        /// </summary>
        public override void Init(object initData)
        {
            #region Logger Init

            // A null initData is logged as the literal text "null", so the structured property
            // always has a value.
            Log.ForContext(this.GetType())
               .Debug("Model Initializing with initData: {@initData}", initData ?? "null");

            #endregion
            #region Event Subscriptions

            // Base initialization runs before the handlers and commands are set up.
            base.Init(initData);
            // The handler is removed first so repeated Init calls add it only once.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            // Checks the current state once, because ConnectivityChanged only fires on later
            // changes.
            CheckConnection();

            #endregion
            #region Command/Instance Initializers

            // Each Init call creates new command instances, so calling Init again replaces the
            // commands that views are bound to.
            SignOutCommand = new Command(async () => await SignOut());
            UploadVehicleCommand = new Command(async () => await UploadVehicle());
            LastDecisionCommand = new Command(async () => await ShowLastDecision());
            ShowAboutCommand = new Command(async () => await ShowAbout());
            ShowSettingsCommand = new Command(async () => await ShowSettings());
            ShowAlertSettingsCommand = new Command(async()=> await ShowAlertSettings());
            // Both SignOutCommand and this command end up in ProceedWithSignout.
            // CancelSignoutCommand only closes the top popup and leaves the signed-in state
            // unchanged.
            ProceedWithSignoutCommand = new Command(async () => await ProceedWithSignout());
            CancelSignoutCommand = new Command(() => CancelSignout());
            OnMoreInfoCommand = new Command(async () => await MoreInfoClicked());

            #endregion
            #region Additional Inits

            // Not awaited. The Tsp properties update after Init returns.
            CheckTspConnectionStatus();

            #endregion
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            #region Logger Entry

            Log.ForContext(this.GetType())
               .Debug("View Appearing");

            #endregion
            #region Base Call

            base.ViewIsAppearing(sender, e);

            #endregion
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            #region Logger Entry

            Log.ForContext(this.GetType())
               .Debug("View Disappearing");

            #endregion
            #region Base Call

            base.ViewIsDisappearing(sender, e);

            #endregion
        }

        #region Navigation Methods
        /// <summary>
        /// Opens the last decision screen only if a LastDecisionDate setting exists for the current
        /// user. If no user is signed in, the lookup is done with a null username.
        /// </summary>
        private async Task ShowLastDecision()
        {
            // With no signed-in user, user is null and the ?. below passes a null username to the
            // settings lookup.
            var user = await _coreServices.AuthenticationService.GetCurrentUser();
            var username = user?.Username;
            var timeSetting = await _coreServices.AppSettingsService.GetUserSetting("LastDecisionDate", username);
            if (timeSetting != null)
            {
                await CoreMethods.PushPageModel<LastDecisionPageModel>(true);
            }
            else
            {
                // The sheet has no cancel or destructive button, only "OK", so it works as a
                // simple notice.
                var message = await this.CoreMethods.DisplayActionSheet("No previous decision transaction found", null, null, "OK");
            }
        }
        private async Task ShowAbout()
        {
            await CoreMethods.PushPageModel<SystemInfoPageModel>(true);
        }

        private async Task ShowSettings()
        {
            await CoreMethods.PushPageModel<SettingsPageModel>(true);
        }

        private async Task ShowAlertSettings()
        {
            await CoreMethods.PushPageModel<AlertSettingsPageModel>(true);
        }

        private async Task UploadVehicle()
        {
            await CoreMethods.PushPageModel<AssociateVehiclePageModel>(true);
        }

        private async Task SignOut()
        {
            await ProceedWithSignout();
        }

        #endregion
        #region Busy Indicator Methods
        /// <summary>
        /// This function invokes a busy popup animation to show the app is processing something
        /// Also see the similar bool field on the page, on which the bound has been placed.
        /// </summary>
        /// <param name="isBusy"></param>
        public void SetBusyFlag(bool isBusy, string message = null)
        {
            // IsBusy is set first, so bound views still update when the busy service could not be
            // resolved and the calls below do nothing.
            IsBusy = isBusy;
            if (isBusy)
            {
                // The message is passed on as given. When the caller omits it, it is null.
                _busyIndicatorService?.Show(message);
            }
            else
            {

                _busyIndicatorService?.Hide();
            }

        }
        #endregion
        #region Connectivity Checks
        /// <summary>
        /// When access is restored, ErrorColor is left as it was. Only the text and visibility are
        /// cleared.
        /// </summary>
        public virtual void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Every access level other than None clears the banner. That includes Local,
            // ConstrainedInternet and Unknown, so a network without internet still hides the
            // warning.
            var access = e.NetworkAccess;
            if (access == NetworkAccess.None)
            {
                ErrorText = AppResources.Internet_Not_Available;
                IsErrorMessageVisible = true;
                // The resource indexer throws if the application resources have no "ErrorColor"
                // entry, and the cast fails if that entry is not a Color.
                ErrorColor = (Color)Application.Current.Resources["ErrorColor"];
            }
            else
            {
                // It is set to "" rather than null. After a null start, this still counts as a
                // change for the ErrorText setter.
                ErrorText = "";
                IsErrorMessageVisible = false;
            }

        }

        /// <summary>
        /// Unlike the change handler, this only ever raises the offline banner and never clears it.
        /// </summary>
        protected virtual void CheckConnection()
        {
            // This reads the current state synchronously, once per Init call.
            var access = Connectivity.NetworkAccess;
            if (access == NetworkAccess.None)
            {
                ErrorText = AppResources.Internet_Not_Available;
                IsErrorMessageVisible = true;
                ErrorColor = (Color)Application.Current.Resources["ErrorColor"];
            }

        }
        #endregion
        #region Signout methods
        private void CancelSignout()
        {
            // The popup pop is not awaited, so the command returns before the popup has closed.
            App.MainNavigationContainer.Navigation.PopPopupAsync();
        }
        /// <summary>
        /// The order matters. Telematics and auth sign-out run before the navigation reset. The
        /// login container must exist before SwitchOutRootNavigation("LoginNavigation") can find it
        /// by name.
        /// </summary>
        private async Task ProceedWithSignout()
        {
            await _tspIntegrationService.Signout();
            await _coreServices.AuthenticationService.SignOut();
            // Popping without animation clears the main stack before the login container takes
            // over.
            await App.MainNavigationContainer.PopToRoot(false);
            // Every sign-out builds a new login container around a newly resolved LoginPageModel,
            // replacing the one App held before.
            App.LoginNavigationContainer = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LoginPageModel>(), "LoginNavigation");
            // The vehicle is unassigned only after authentication sign-out and the navigation
            // reset have finished.
            await _coreServices.VehicleService.Unassign();
            // GetGlobalSetting may return null when the setting was never saved. The ?. then
            // yields a null name, and the check below skips it.
            var lastLoggedInUser = await _coreServices.AppSettingsService.GetGlobalSetting("LastLoginUsername");
            var lastLoggedInUsername = lastLoggedInUser?.Value;
            // A last login name containing "_auto_" is cleared, so it is not offered again at the
            // login screen.
            if (!string.IsNullOrWhiteSpace(lastLoggedInUsername) && lastLoggedInUsername.Contains("_auto_"))
            {
                // The name is overwritten with "" rather than removed, so the whitespace check
                // treats it as absent next time. For example, "driver_auto_7" is cleared and
                // "driver7" is kept.
                await _coreServices.AppSettingsService.SaveGlobalSetting("LastLoginUsername", "");
            }
            // The root switch is the last step, so the login screen appears only after every
            // sign-out step above has completed.
            CoreMethods.SwitchOutRootNavigation("LoginNavigation");
        }
        #endregion
        #region browser methods
        private async Task MoreInfoClicked()
        {
            // This opens a fixed web address in the system handler. The bool that TryOpenAsync
            // returns is not checked, so nothing is shown when no handler can open it.
            await Launcher.TryOpenAsync("https://bypassinfo.example/");
        }
        #endregion
        #region tsp related methods 

        /// <summary>
        /// Non-telematics users get IsTspUser false, and the connection text is not touched.
        /// Otherwise, "Connected" means a vehicle is assigned, for example "&lt;short name&gt;
        /// Connected".
        /// </summary>
        async Task CheckTspConnectionStatus()
        {
            // The provider is read synchronously from the telematics service.
            // TelematicsProvider.NONE marks a user without telematics.
            var inTspUser = _tspIntegrationService.Provider;
            if (inTspUser == TelematicsProvider.NONE)
            {
                // Returning here leaves IsTspConnected at its previous value as well as the text.
                IsTspUser = false;
                return;
            }
            else
            {

                IsTspUser = true;
                // The connected state depends only on whether an assigned vehicle exists. A null
                // result gives "<short name> Disconnected" and IsTspConnected false.
                var tspUserVehicle = await _coreServices.VehicleService.GetAssigned();
                if (tspUserVehicle == null)
                {
                    TspConnectedText = EnumHelper.GetShortName(inTspUser) + " Disconnected";
                    IsTspConnected = false;
                }
                else
                {
                    TspConnectedText = EnumHelper.GetShortName(inTspUser) + " Connected";
                    IsTspConnected = true;
                }
            }
        }

        
        /// <summary>
        /// An async void wrapper is used because MessagingCenter callbacks cannot be awaited.
        /// </summary>
        private async void CallCheckTspConnection(App sender)
        {
            // The App sender is not used. Each message reruns the same provider and
            // assigned-vehicle check that Init started.
            await CheckTspConnectionStatus();
        }
        #endregion
    }
}
