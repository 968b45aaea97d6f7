/*
 * Drives the screen shown while the app connects to a telematics service provider. Init reads the
 * current provider from the integration service, fills in the name, VIN and on-screen texts, and
 * turns on the loading screen. Progress values and handled errors arrive as MessagingCenter
 * messages from TSPIntegrationService under the "TPSAuthProgress" and "TPSHandledError" keys.
 * These are subscribed in the constructor and dropped when the view disappears. Each error clears
 * every screen flag and then shows one error screen with its title and text. Acknowledging an
 * error clears the flags again and brings back the loading screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core.Implementation.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class TSPIntegrationPageModel : BasePageModel
    {
        #region FIELDS
        /// <summary>
        /// Assigned once in the constructor; Init requires its CurrentTSP to be non-null.
        /// </summary>
        ITSPIntegrationService _tspIntegrationService;
        /// <summary>
        /// Copied from the current provider in PopulateRequiredValues, as is packageId.
        /// </summary>
        TelematicsProvider tspProvider;
        string packageId;
        INativeInteractionService _nativeInteractionService;
        private readonly ITelematicsIntegrationRouter _telematicsIntegrationRouter;
        /// <summary>
        /// The three error texts start as empty strings, so their getters return "" rather than
        /// null until an error or PopulateTextFields sets them.
        /// </summary>
        private string errorScreenMessage = string.Empty;
        private string errorScreenTitle = string.Empty;
        private string aknowledgeErrorButtonText = string.Empty;
        private string loadingMessage;
        private string appName;
        /// <summary>
        /// Fed by OnProgressCallback; the setter stores whatever double arrives and does no
        /// clamping to the 0–1 range in the summary.
        /// </summary>
        private double progress;
        private string vin;
        private bool showLoadingScreen;
        private bool showVinErrorScreen;
        private bool showAuthenticationErrorScreen;
        private bool showAuthenticationFailedScreen;
        private bool showConnectionError;
        private bool showErrorBackground;
        private ICommand aknowledgedError;
        private bool isDeadEndErrorCode;
        private ICommand dismissCommand;
        #endregion FIELDS

        #region PROPERTIES
        /// <summary>
        /// Message to be presented on screen as we wait for vehicle data
        /// </summary>
        public string LoadingMessage { 
            get => loadingMessage;
            set
            {
                // The ordinal comparison makes a value that differs only in letter case count as a
                // change and raise PropertyChanged; an identical value returns early, so bindings
                // see no notification.
                if (string.Equals(loadingMessage, value, StringComparison.Ordinal))
                    return;
                
                loadingMessage = value;
                RaisePropertyChanged(nameof(LoadingMessage));
            } 
        }
        /// <summary>
        /// Name of the selected TSP - can be null
        /// </summary>
        public string AppName {
            get => appName;
            set
            {
                if (string.Equals(appName, value, StringComparison.Ordinal))
                    return;
                
                appName = value;
                RaisePropertyChanged(nameof(AppName));
            } 
        }
        /// <summary>
        /// Progress from zero (0) to One(1)
        /// </summary>
        public double Progress { 
            get => progress;
            set
            {
                // Exact double equality: sending 0.5 twice raises PropertyChanged only for the
                // first 0.5.
                if (progress == value)
                    return;
                
                progress = value;
                RaisePropertyChanged(nameof(Progress));
            } 
        }
        /// <summary>
        /// VIN provided by the selected TSP
        /// </summary>
        public string VIN { 
            get => vin;
            set
            {
                if (string.Equals(vin, value, StringComparison.Ordinal))
                    return;
                
                vin = value;
                RaisePropertyChanged(nameof(VIN));
            } 
        }

        public bool ShowLoadingScreen {
            get => showLoadingScreen;
            set
            {
                if (showLoadingScreen == value)
                    return;
                
                showLoadingScreen = value;
                RaisePropertyChanged(nameof(ShowLoadingScreen));
            }
        }

        public bool ShowVinErrorScreen {
            get => showVinErrorScreen;
            set
            {
                if (showVinErrorScreen == value)
                    return;
                
                showVinErrorScreen = value;
                RaisePropertyChanged(nameof(ShowVinErrorScreen));
            }
        }

        public bool ShowAuthenticationErrorScreen
        {
            get => showAuthenticationErrorScreen;
            set
            {
                if (showAuthenticationErrorScreen == value)
                    return;
                
                showAuthenticationErrorScreen = value;
                RaisePropertyChanged(nameof(ShowAuthenticationErrorScreen));
            }
        }
        public bool ShowAuthenticationFailedScreen
        {
            get => showAuthenticationFailedScreen;
            set
            {
                if (showAuthenticationFailedScreen == value)
                    return;
                
                showAuthenticationFailedScreen = value;
                RaisePropertyChanged(nameof(ShowAuthenticationFailedScreen));
            }
        }
        public bool ShowConnectionError
        {
            get => showConnectionError;
            set
            {
                if (showConnectionError == value)
                    return;
                
                showConnectionError = value;
                RaisePropertyChanged(nameof(ShowConnectionError));
            }
        }

        public string ErrorScreenMessage
        {
            get => errorScreenMessage;
            set
            {
                if (string.Equals(errorScreenMessage, value, StringComparison.Ordinal))
                    return;
                
                errorScreenMessage = value;
                RaisePropertyChanged(nameof(ErrorScreenMessage));
            }
        }
        
        public string ErrorScreenTitle
        {
            get => errorScreenTitle;
            set
            {
                if (string.Equals(errorScreenTitle, value, StringComparison.Ordinal))
                    return;
                
                errorScreenTitle = value;
                RaisePropertyChanged(nameof(ErrorScreenTitle));
            }
        }

        /// <summary>
        /// Every handled error sets this to true, and ResetErrorState sets it back to false.
        /// </summary>
        public bool ShowErrorBackground
        {
            get => showErrorBackground;
            set
            {
                if (showErrorBackground == value)
                    return;
                
                showErrorBackground = value;
                RaisePropertyChanged(nameof(ShowErrorBackground));
            }
        }
        
        public string AknowledgeErrorButtonText
        {
            get => aknowledgeErrorButtonText;
            set
            {
                if (string.Equals(aknowledgeErrorButtonText, value, StringComparison.Ordinal))
                    return;
                
                aknowledgeErrorButtonText = value;
                RaisePropertyChanged(nameof(AknowledgeErrorButtonText));
            }
        }

        public ICommand AknowledgedError
        {
            get => aknowledgedError;
            private set
            {
                // Static object.Equals accepts null on either side, so the first assignment in the
                // constructor, replacing null, raises the change.
                if (Equals(aknowledgedError, value))
                    return;
                
                aknowledgedError = value;
                RaisePropertyChanged(nameof(AknowledgedError));
            }
        }

        public bool IsDeadEndErrorCode
        {
            get => isDeadEndErrorCode;
            // The setter is private and OnHandledErrorThrown sets this to true only for the two
            // VIN error cases.
            private set
            {
                if (isDeadEndErrorCode == value)
                    return;
                
                isDeadEndErrorCode = value;
                RaisePropertyChanged(nameof(IsDeadEndErrorCode));
            }
        }
        
        public ICommand DismissCommand
        {
            get => dismissCommand;
            private set
            {
                if (Equals(dismissCommand, value))
                    return;
                
                dismissCommand = value;
                RaisePropertyChanged(nameof(DismissCommand));
            }
        }
        #endregion PROPERTIES

        #region LIFECYCLE

        /// <summary>
        /// Both commands and both message subscriptions are set up here, so the instance receives
        /// progress and error messages from construction on, before Init runs.
        /// </summary>
        public TSPIntegrationPageModel(ICoreServices coreServices, 
            INotificationScheduler notificatonScheduler,
            IAppSettingsService settingsService,
            ITSPIntegrationService tspIntegrationService,
            INativeInteractionService nativeInteractionService,
            ITelematicsIntegrationRouter telematicsIntegrationRouter) : base(coreServices, notificatonScheduler)
        {
            _tspIntegrationService = tspIntegrationService;
            _nativeInteractionService = nativeInteractionService;
            _telematicsIntegrationRouter = telematicsIntegrationRouter;
            
            // The acknowledge command hides any error screen and shows the loading screen again
            // through HandleAknowledgeError.
            AknowledgedError = new Command(() => { HandleAknowledgeError(); });
            DismissCommand = new Command(async () => { await DismissPage(); });
            
            // The sender type is the concrete TSPIntegrationService, so messages with these keys
            // from any other sender type are not delivered to these handlers.
            MessagingCenter.Subscribe<TSPIntegrationService, double>(this, "TPSAuthProgress", OnProgressCallback);
            MessagingCenter.Subscribe<TSPIntegrationService, TelematicsIntegrationErrorType>(this, "TPSHandledError", OnHandledErrorThrown);
        }

        /// <summary>
        /// Leaving the page while a VIN, connection or authentication-error screen is up resets the
        /// flags to the loading state, and then both message subscriptions are removed.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            if (ShowVinErrorScreen || ShowConnectionError || ShowAuthenticationErrorScreen)
                HandleAknowledgeError();
         
            MessagingCenter.Unsubscribe<TSPIntegrationService, double>(this, "TPSAuthProgress");
            MessagingCenter.Unsubscribe<TSPIntegrationService, TelematicsIntegrationErrorType>(this, "TPSHandledError");
        }

        /// <summary>
        /// initData is ignored; the provider comes from the integration service and is required, so
        /// a missing CurrentTSP throws before any state changes.
        /// </summary>
        public override void Init(object initData)
        {
            if (_tspIntegrationService.CurrentTSP == null)
            {
                throw new Exception("Cannot proceed without a CurrentTSP");
            }

            ShowLoadingScreen = true;
            // Must run before PopulateTextFields, which picks its texts from the AppName set here.
            PopulateRequiredValues(_tspIntegrationService.CurrentTSP);
            PopulateTextFields();
        }
        #endregion LIFECYCLE

        #region CONVIENCE METHODS
        void PopulateRequiredValues(Core.Interfaces.TelematicsServiceProviders.ITSP tsp)
        {
            AppName = tsp.Name;
            VIN = tsp.VIN;
            packageId = tsp.PackageName;
            tspProvider = tsp.TelematicsProvider;
        }
        void PopulateTextFields()
        {
            // A null or empty name selects the generic texts. For a name "Fleet" the loading text
            // becomes "Connecting IxvaNix with Fleet..." and the button reads "Return to Fleet".
            if (!string.IsNullOrEmpty(AppName))
            {
                LoadingMessage = $"Connecting IxvaNix with {AppName}...";
                AknowledgeErrorButtonText = $"Return to {AppName}";
            }
            else
            {
                LoadingMessage = "Connecting IxvaNix to TSP provider...";
                AknowledgeErrorButtonText = "Close";
            }
        }
        #endregion CONVIENCE METHODS

        #region EVENT HANDLERS
        /// <summary>
        /// Runs for each "TPSAuthProgress" message and passes the value straight to the bound
        /// Progress property.
        /// </summary>
        void OnProgressCallback(ITSPIntegrationService sender, Double progress)
        {
            Progress = progress;
        }
        /// <summary>
        /// ResetErrorState runs first, so at most one error-screen flag is on afterwards and the
        /// loading screen is hidden. For an error type not listed below, every screen flag stays
        /// off except ShowErrorBackground, and the message and title keep their previous values.
        /// </summary>
        void OnHandledErrorThrown(ITSPIntegrationService sender, TelematicsIntegrationErrorType errorType)
        {
            ResetErrorState();
            ShowErrorBackground = true;
            switch (errorType)
            {
                case TelematicsIntegrationErrorType.VehicleIdentificationNumberNotFound:
                    ShowVinErrorScreen = true;
                    ErrorScreenMessage = "The vehicle identification number we received is empty or invalid. Please try again.";
                    ErrorScreenTitle = "VIN Missing or Invalid";
                    // Only the two VIN cases mark the error as a dead end; the authentication and
                    // network cases leave it false.
                    IsDeadEndErrorCode = true;
                    break;
                case TelematicsIntegrationErrorType.VehicleIdentificationNumberInvalid:
                    ShowVinErrorScreen = true;
                    ErrorScreenMessage = "We were unable to locate this vehicle identification number. Please try again.";
                    ErrorScreenTitle = "VIN not found";
                    IsDeadEndErrorCode = true;
                    break;
                case TelematicsIntegrationErrorType.OKTAAuthenticationFailed:
                    ShowAuthenticationFailedScreen = true;
                    ErrorScreenMessage = $"The integration process failed to authenticate.";
                    ErrorScreenTitle = "Authentication Failed";
                    break;
                case TelematicsIntegrationErrorType.OKTAAuthenticationError:
                    ShowAuthenticationErrorScreen = true;
                    ErrorScreenMessage = $"The integration process errored during authentication.";
                    ErrorScreenTitle = "Authentication Error";
                    break;
                case TelematicsIntegrationErrorType.NetworkError:
                    ShowConnectionError = true;
                    ErrorScreenMessage = $"Network connection failed. Check your internet to continue.";
                    // The network error sets an empty title instead of keeping the one from an
                    // earlier error.
                    ErrorScreenTitle = "";
                    break;
            }
        }

        #endregion EVENT HANDLERS

        #region ERROR HANDLING
        /// <summary>
        /// Clears all seven visibility flags, including the loading screen and the dead-end flag.
        /// The message, title and button texts are left as they are.
        /// </summary>
        void ResetErrorState()
        {
            ShowVinErrorScreen = false;
            ShowLoadingScreen = false;
            ShowErrorBackground = false;
            IsDeadEndErrorCode = false;
            ShowConnectionError = false;
            ShowAuthenticationFailedScreen = false;
            ShowAuthenticationErrorScreen = false;
        }
        #endregion ERROR HANDLING

        /// <summary>
        /// The reset followed by ShowLoadingScreen leaves the loading screen as the only visible
        /// state.
        /// </summary>
        void HandleAknowledgeError()
        {
            ResetErrorState();
            ShowLoadingScreen = true;
        }
        
        /// <summary>
        /// Runs from DismissCommand and pushes the login page model, passing true to the push call.
        /// </summary>
        async Task DismissPage()
        {
            await CoreMethods.PushPageModel<LoginPageModel>(true);
        }
    }
}
