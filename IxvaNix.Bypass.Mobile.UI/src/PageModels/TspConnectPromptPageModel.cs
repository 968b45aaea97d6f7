/*
 * Drives the screen that links this app to a telematics service provider (TSP) application. It
 * loads the selectable providers, filters them as the user types a name, checks that the chosen
 * app is installed, and then asks the integration service for a TSP and its VIN. Bindable
 * properties hold all visible text and flags. The commands built in the constructor route taps
 * into the private handlers. ErrorCode and failCount carry state between attempts: ErrorCode
 * decides what the link button does on its next press, and a third counted failure since the last
 * reset returns the page to its initial prompt. Typed filtering finds nothing until
 * ViewIsAppearing has filled the provider lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
	public class TspConnectPromptPageModel : BasePageModel
    {
		/// <summary>
		/// FinalActionButtonText switches between these labels: linkAppText while the selection is
		/// usable, and tryAgainText after an install or VIN-retrieval failure.
		/// </summary>
		private const string linkAppText = "Link App";
		private const string tryAgainText = "Try Again";
		private const string goBackText = "Go Back";

	    /// <summary>
	    /// Both messages take the application name as their single {0} argument through
	    /// string.Format.
	    /// </summary>
	    private const string errorAppNotInstalledText = "The app {0} does not appear to be installed. Please check your device.";
		private const string errorAppNotLoggedInText = "Please verify you are logged into {0}, and try again.";
		private const string errorConnectionFailed = "Connection failed";
		private const string errorVinNotEnrolledTitle = "VIN not found.";
		private const string errorVinNotEnrolledText = "We were unable to locate this vehicle identification number. Please try again.";

        /// <summary>
        /// Counts failures recorded by CheckErrorCount since the last InitializeTextProperties
        /// call, which sets it back to zero.
        /// </summary>
        private int failCount = 0;
        /// <summary>
        /// While true, ViewIsAppearing returns before rescanning providers, so a scan cannot
        /// overwrite the selection that Login is driving.
        /// </summary>
        private bool isLoggingIn = false;
        private readonly IAppSettingsService _appSettingsService;
		private readonly ITspConfigurationRepository providerConfigurationRepo;
		private readonly ITelematicsSearchService searchService;
		private readonly ITSPIntegrationService _tspIntegrationService;
		private readonly ICacheService cacheService;
		private readonly IOpenCabTelematicsService openCabService;
		private readonly IVehicleAuthenticationService vehicleAuthService;
		private readonly IVehicleService vehicleService;
		private readonly IVehicleRepository vehicleRepository;
		private readonly IBusyIndicatorService busyIndicatorService;
        private readonly ITelematicsIntegrationRouter telematicsIntegrationRouter;
        private readonly INativeInteractionService nativeInteractionService;

	    /// <summary>
	    /// Every setter in this class compares with the stored value first and returns early, so
	    /// bindings only see PropertyChanged when the value really changes.
	    /// </summary>
	    public string PromptText
	    {
		    get => _promptText;
		    set
		    {
			    if (string.Equals(_promptText, value, StringComparison.Ordinal)) return;
				_promptText = value;
			    RaisePropertyChanged(nameof(PromptText));
		    }
	    }

	    public string PromptErrorText
	    {
		    get => _promptErrorText;
		    set
		    {
			    if (string.Equals(_promptErrorText, value, StringComparison.Ordinal)) return;
			    _promptErrorText = value;
			    RaisePropertyChanged(nameof(PromptErrorText));
		    }
	    }

	    public string LaunchPromptTitle
	    {
		    get => _launchPromptTitle;
		    set
		    {
			    if (string.Equals(_launchPromptTitle, value, StringComparison.Ordinal)) return;
			    _launchPromptTitle = value;
			    RaisePropertyChanged(nameof(LaunchPromptTitle));
		    }
	    }
	    public string LaunchPromptSubText 
	    { 
		    get => _launchPromptSubText;
		    set
		    {
			    if (string.Equals(_launchPromptSubText, value, StringComparison.Ordinal)) return;
			    _launchPromptSubText = value;
			    RaisePropertyChanged("LaunchPromptSubText");
		    }
	    }
		public string LaunchTSPAppButtonText
		{
		    get => _launchTSPAppButtonText;
		    set
		    {
				if (string.Equals(_launchTSPAppButtonText, value, StringComparison.Ordinal)) return;
			    _launchTSPAppButtonText = value;
				RaisePropertyChanged(nameof(LaunchTSPAppButtonText));
		    }
	    }

	    public string FinalActionButtonText
	    {
		    get => _finalActionButtonText;
		    set
		    {
				if (string.Equals(_finalActionButtonText, value, StringComparison.Ordinal)) return;
			    _finalActionButtonText = value;
			    RaisePropertyChanged("FinalActionButtonText");
			}
	    }

		public string ApplicationName
		{
			get => _applicationName;
			set
			{
				if (string.Equals(_applicationName, value, StringComparison.Ordinal)) return;
				_applicationName = value;
				RaisePropertyChanged(nameof(ApplicationName));
			}

		}

		public string AppErrorTitle
		{
			get => _appErrorTitle;
			set
			{
				if (string.Equals(_appErrorTitle, value, StringComparison.Ordinal)) return;
				_appErrorTitle = value;
				RaisePropertyChanged(nameof(AppErrorTitle));
			}
		}

		public TelematicProviderConfiguration SelectedApplication
		{
			get => _selectedApplication;
			set
			{
				if (_selectedApplication == value) return;
				_selectedApplication = value;
				RaisePropertyChanged(nameof(SelectedApplication));
			}
		}

		public bool ShowPrompt
		{
			get => _showPrompt;
			set
			{
				if (_showPrompt == value) return;
				_showPrompt = value;
				RaisePropertyChanged(nameof(ShowPrompt));
			}
		}
		public bool ShowLaunchPrompt
		{
			get => _showLaunchPrompt;
			set
			{
				if (_showLaunchPrompt == value) return;
				_showLaunchPrompt = value;
				RaisePropertyChanged("ShowLaunchPrompt");
			}

		}

		public bool ShowSelector
		{
			get => _showSelector;
			set
			{
				if (_showSelector == value) return;
				_showSelector = value;
				RaisePropertyChanged(nameof(ShowSelector));
			}
		}

		public bool ShowList
		{
			get => _showList;
			set
			{
				if (_showList == value) return;
				_showList = value;
				RaisePropertyChanged(nameof(ShowList));
			}
		}

		public bool AppSelected
		{
			get => _appSelected;
			set
			{
				if (_appSelected == value) return;
				_appSelected = value;
				RaisePropertyChanged(nameof(AppSelected));
			}
		}

		public bool ShowApplicationNotFoundError
		{
			get => _showApplicationNotFoundError;
			set
			{
				if (_showApplicationNotFoundError == value) return;
				_showApplicationNotFoundError = value;
				RaisePropertyChanged("ShowApplicationNotFoundError");
			}
		}

		public bool ShowApplicationConnectionError
		{
			get => _showApplicationConnectionError;
			set
			{
				if (_showApplicationConnectionError == value) return;
				_showApplicationConnectionError = value;
				RaisePropertyChanged("ShowApplicationConnectionError");
			}
		}

		public bool ShowNetworkConenctionError
		{
			get => _showNetworkConnectionError;
			set
			{
				if (_showNetworkConnectionError == value) return;
				_showNetworkConnectionError = value;
				RaisePropertyChanged(nameof(ShowNetworkConenctionError));
			}
		}

		/// <summary>
		/// The setter also raises IsDeadEndErrorCode, because that property is computed from
		/// ErrorCode and has no setter of its own to notify bindings.
		/// </summary>
		public ProviderErrorStatusEnum ErrorCode
		{
			get
			{
				return _errorCode;
			}
			set
			{
				if (_errorCode == value) return;
				_errorCode = value;
				RaisePropertyChanged(nameof(IsDeadEndErrorCode));
				RaisePropertyChanged(nameof(ErrorCode));
			}
		}

		/// <summary>
		/// True only for VinNotFound. With that code, the next press of the link button resets the
		/// prompt instead of retrying.
		/// </summary>
		public bool IsDeadEndErrorCode => ErrorCode == ProviderErrorStatusEnum.VinNotFound;

	    /// <summary>
	    /// The equality check is a reference comparison on the list. Adding items to the same
	    /// instance does not notify, so callers that fill the list in place raise PropertyChanged
	    /// themselves.
	    /// </summary>
	    public List<TelematicProviderConfiguration> FilteredList
	    {
		    get => _filteredList;
		    set
		    {
			    if (Equals(FilteredList, value)) return;
			    _filteredList = value;
			    RaisePropertyChanged(nameof(FilteredList));
		    }
	    }

	    public ICommand AppNameSelected
	    {
		    get => _appNameSelected;
		    private set
		    {
			    if (Equals(_appNameSelected, value)) return;
			    _appNameSelected = value;
			    RaisePropertyChanged(nameof(AppNameSelected));
		    }
	    }

	    public ICommand AppNameTextChanged
	    {
		    get => _appNameTextChanged;
		    private set
		    {
			    if (Equals(_appNameTextChanged, value)) return;
			    _appNameTextChanged = value;
			    RaisePropertyChanged(nameof(AppNameTextChanged));
		    }
	    }

	    public ICommand SkipCommand
	    {
		    get => _skipCommand;
		    private set
		    {
			    if (Equals(_skipCommand, value)) return;
			    _skipCommand = value;
			    RaisePropertyChanged(nameof(SkipCommand));
		    }
	    }

	    public ICommand LinkCommand
	    {
		    get => _linkCommand;
		    private set
		    {
			    if (Equals(_linkCommand, value)) return;
			    _linkCommand = value;
			    RaisePropertyChanged(nameof(LinkCommand));
		    }
	    }

		public ICommand LinkAppCommand
		{
			get => _linkAppCommand;
			private set
			{
				if (Equals(_linkAppCommand, value)) return;
				_linkAppCommand = value;
				RaisePropertyChanged(nameof(LinkAppCommand));
			}
		}

		public ICommand LaunchTSPAppCommand
		{
			get => _LaunchTSPAppCommand;
			private set
			{
				if (Equals(_LaunchTSPAppCommand, value)) return;
				_LaunchTSPAppCommand = value;
				RaisePropertyChanged(nameof(LaunchTSPAppCommand));
			}
		}
        public ICommand DismissCommand
		{
			get => _dismissCommand;
			private set
			{
				if (Equals(_dismissCommand, value)) return;
				_dismissCommand = value;
				RaisePropertyChanged(nameof(DismissCommand));
			}
		}

	    private string _promptText;
	    private string _promptErrorText;
	    private string _launchPromptTitle;
	    private string _launchPromptSubText;
	    private string _launchTSPAppButtonText;
	    private string _finalActionButtonText;
	    private string _applicationName = string.Empty;
	    private string _appErrorTitle = string.Empty;
	    private TelematicProviderConfiguration _selectedApplication;
	    private bool _showPrompt;
	    private bool _showLaunchPrompt;
	    private bool _showSelector;
	    private bool _showList;
	    private bool _appSelected;
	    private bool _showApplicationNotFoundError;
	    private bool _showApplicationConnectionError;
	    private bool _showNetworkConnectionError;
	    private ProviderErrorStatusEnum _errorCode;
	    /// <summary>
	    /// The provider lists start empty rather than null, so Concat, AddRange and Count work
	    /// before the first scan completes.
	    /// </summary>
	    private List<TelematicProviderConfiguration> _filteredList = new List<TelematicProviderConfiguration>();
	    private List<TelematicProviderConfiguration> _approvedProviders = new List<TelematicProviderConfiguration>();
        private List<TelematicProviderConfiguration> _openCabProviders = new List<TelematicProviderConfiguration>();
        private ICommand _appNameSelected;
	    private ICommand _appNameTextChanged;
	    private ICommand _skipCommand;
	    private ICommand _linkCommand;
	    private ICommand _linkAppCommand;
	    private ICommand _LaunchTSPAppCommand;
	    private ICommand _dismissCommand;

        public TspConnectPromptPageModel(IBusyIndicatorService busyIndicatorService,
										 ICoreServices coreServices,
										 ICacheService cacheService,
										 INotificationScheduler notificatonScheduler,
		                                 IOpenCabTelematicsService openCabService,
										 ITelematicsIntegrationRouter telematicsIntegrationRouter,
		                                 ITspConfigurationRepository providerConfigurationRepo,
										 ITelematicsSearchService searchService,
		                                 ITSPIntegrationService tspIntegrationService,
		                                 IVehicleAuthenticationService vehicleAuthService,
		                                 IVehicleService vehicleService,
		                                 IAppSettingsService appSettingsService,
		                                 IVehicleRepository vehicleRepository,
		                                 INativeInteractionService nativeInteractionService) : base(coreServices, notificatonScheduler)
        {

					// The lambdas read the service fields assigned below only when a command
					// executes. By then the constructor has finished, so the assignment order does
					// not matter.
					SkipCommand = new Command(async () => await SkipOrCancelClicked());
					LinkCommand = new Command(() => SetupProviderSelection());
					AppNameTextChanged = new Command(() => Handle_AppNameTextChanged());
					AppNameSelected = new Command(async() => await Handle_ApplicationSelected());
					LinkAppCommand = new Command(async() => await LinkAppAndLogin());
					LaunchTSPAppCommand = new Command(() => LaunchTSPApp());
					DismissCommand = new Command(async() => await DismissClicked());


            _appSettingsService = appSettingsService;
			this.providerConfigurationRepo = providerConfigurationRepo;
			this.searchService = searchService;
            _tspIntegrationService = tspIntegrationService;
			this.cacheService = cacheService;
			this.openCabService = openCabService;
			this.vehicleAuthService = vehicleAuthService;
			this.vehicleService = vehicleService;
			this.vehicleRepository = vehicleRepository;
			this.busyIndicatorService = busyIndicatorService;
			this.telematicsIntegrationRouter = telematicsIntegrationRouter;
			this.nativeInteractionService = nativeInteractionService;

   			// Runs last so the initial texts and visibility flags are set through the notifying
   			// setters once the services are in place.
   			InitializeTextProperties();
        }

		/// <summary>
		/// Restores the first-screen state: the intro prompt is shown, the selector and launch
		/// prompt are hidden, there is no selection, and every error flag is cleared. Pass
		/// clearList = false to keep the current FilteredList, as the VinNotFound path does.
		/// </summary>
		private void InitializeTextProperties(bool clearList = true)
        {
            PromptText = "Commercial trucking companies often require use of a Telematics Service Provider(TSP), ELD or other vehicle/driver application. ";
            LaunchPromptTitle = "Link through your TSP application";
            FinalActionButtonText = linkAppText;
			ShowPrompt = true;
            ShowLaunchPrompt = false;
            ShowSelector = false;
			ShowList = false;
			AppSelected = false;
			ApplicationName = string.Empty;
			SelectedApplication = null;

            ShowNetworkConenctionError = false;
			ShowApplicationConnectionError = false;
			ShowApplicationNotFoundError = false;
			AppErrorTitle = errorConnectionFailed;

            if (clearList)
            {
                FilteredList = new List<TelematicProviderConfiguration>();
            }
            // Resetting here means that after a three-failure reset, the user gets another three
            // attempts.
            failCount = 0;
        }

		/// <summary>
		/// Fills both provider lists that the filtering and selection code reads.
		/// </summary>
		private async Task ScanForProviders()
		{
			var openCabScanTask = openCabService.ScanForProviders();
			var approvedScanTask = providerConfigurationRepo.GetTelematicsProviders();
			// Both lookups run concurrently. If either one faults, WhenAll throws before the
			// assignments below, so the previous lists stay in place and ViewIsAppearing handles
			// the exception.
			await Task.WhenAll(openCabScanTask, approvedScanTask);
			// The tasks have already completed at this point, so these awaits only unwrap their
			// results.
			_openCabProviders = await openCabScanTask;
			var approvedProviders = await approvedScanTask;
			// Only approved providers flagged IsAllowedToManuallyIntegrate are kept. The OpenCab
			// results are kept unfiltered.
			_approvedProviders = approvedProviders.Where(x => x.IsAllowedToManuallyIntegrate).ToList();
		}

		/// <summary>
		/// Runs the whole manual flow in code: it opens the selector, with a filled list if it was
		/// empty, then selects the provider, checks its installation, and attempts the link. Each
		/// step depends on state that the previous step sets.
		/// </summary>
		private async Task Login(TelematicProviderConfiguration provider)
		{
			isLoggingIn = true;
			SetupProviderSelection();
			SelectedApplication = provider;
			await Handle_ApplicationSelected();
			await LinkAppAndLogin();
		}

		/// <summary>
		/// Handler for the final action button, whose meaning depends on ErrorCode. It can recheck
		/// the installation, reset after a VinNotFound error, or fetch the TSP and integrate it. A
		/// blank VIN leads to the launch prompt instead of integration.
		/// </summary>
		private async Task LinkAppAndLogin()
        {
			ITSP tsp = null;

			// With no selection there is nothing to link. Clearing AppSelected keeps the view from
			// showing a selected state.
			if (SelectedApplication == null)
			{
				AppSelected = false;
				return;
			}
			try
			{
				// Local helper for the case where the TSP has no VIN yet: the selector is replaced
				// by a prompt to open the provider's own app from this device.
				void showLaunchPrompt()
				{
					ShowLaunchPrompt = true;
					ShowSelector = false;
					LaunchPromptSubText = "Launch " + SelectedApplication.Name +
						  " from IxvaNix application on this device.";
					LaunchTSPAppButtonText = "Launch " + SelectedApplication.Name;
					busyIndicatorService.Hide();
				}

				ShowNetworkConenctionError = false;

				// The button reads "Try Again" in these states, so the press repeats the failed
				// step instead of integrating. Other codes, such as UnableToAccessVehicleDataApi,
				// fall through and retry the integration.
				switch (ErrorCode)
				{
					// The installation is checked again. If the app is now present, the check
					// resets ErrorCode to None, so the next press performs the link.
					case (ProviderErrorStatusEnum.AppNotInstalled):
						await Handle_ApplicationSelected();
						return;
					// Returns to the intro prompt but keeps the filtered list, then clears the
					// code so the following press behaves normally.
					case ProviderErrorStatusEnum.VinNotFound:
						InitializeTextProperties(false);
						ErrorCode = ProviderErrorStatusEnum.None;
						return;

				}

				busyIndicatorService.Show("Preparing integration...");
				tsp = await _tspIntegrationService.GetTSPFromProviderConfiguration(SelectedApplication);

				// A null TSP and a TSP without a VIN are treated the same way here: both show the
				// launch prompt.
				if (string.IsNullOrWhiteSpace(tsp?.VIN))
				{
					showLaunchPrompt();
					return;
				}

				// Reached while retrying after a VIN-retrieval error, for example with ErrorCode
				// UnableToAccessVehicleDataApi. This hides the stale connection error before
				// integrating.
				if (ErrorCode != ProviderErrorStatusEnum.None)
				{
					ShowApplicationConnectionError = false;
				}

				busyIndicatorService.Hide();
				// The busy indicator is hidden before this call, so the integration step runs
				// without the "Preparing integration..." overlay.
				await _tspIntegrationService.IntegrateTSP(tsp);
			}
			catch (ErrorRetrievingVinFromProviderException)
			{
				// Handled on the page rather than on the error page: it shows a "not logged in"
				// message and counts the failure.
				AppErrorRetrievingVinFromProvider();
			}
			catch (Exception e)
			{
				// Any other exception is logged, reported to App Center Crashes, and sent to the
				// general integration error page.
				Log.Error(e, "Unknown error logging into TSP");
				Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
				NavigateToErrorPage(Core.Models.Enums.TelematicsIntegrationErrorType.General);
			}
			finally
            {
                // Runs on every exit path, including the early returns, so the indicator shown
                // above is never left visible.
                busyIndicatorService.Hide();
            }
        }

		private void AppErrorRetrievingVinFromProvider()
		{
			// Prefers the name shown in the text box and falls back to the selected provider's
			// name when that box is blank.
			var appName = !string.IsNullOrWhiteSpace(ApplicationName) ? ApplicationName : SelectedApplication?.Name;
			FinalActionButtonText = tryAgainText;
			PromptErrorText = string.Format(errorAppNotLoggedInText, appName);
			AppErrorTitle = errorConnectionFailed;
			ShowApplicationConnectionError = true;
			ErrorCode = ProviderErrorStatusEnum.UnableToAccessVehicleDataApi;
			busyIndicatorService.Hide();
			// Counting here means three VIN failures in a row reset the page. For example,
			// failCount goes 1, 2, 3, and then InitializeTextProperties clears it to 0.
			CheckErrorCount();
		}

		/// <summary>
		/// Shared failure counter for both the install check and VIN retrieval. Each call adds one.
		/// When the count reaches 3, the page is reset to its initial state, which clears the
		/// selection, the errors and the list.
		/// </summary>
		private void CheckErrorCount()
		{
			failCount = failCount + 1;
			if (failCount >= 3)
			{
				InitializeTextProperties();
			}
		}

		/// <summary>
		/// Runs when a provider is picked from the list. It marks the selection, copies its name
		/// into the text box, hides the list, and sets ErrorCode from the installation check.
		/// </summary>
		private async Task Handle_ApplicationSelected()
		{
			if (SelectedApplication != null)
			{
				AppSelected = true;
				ApplicationName = SelectedApplication.Name;
				ShowList = false;
				bool isApplicationInstalled = await searchService.IsApplicationInstalled(SelectedApplication.PackageName);

				// The installation only matters for app-to-app providers. Any other provider
				// passes, whether or not its package is found.
				if (isApplicationInstalled || !SelectedApplication.IsAppToAppIntegration)
				{
					FinalActionButtonText = linkAppText;
					ErrorCode = ProviderErrorStatusEnum.None;
					ShowApplicationNotFoundError = false;
					ShowApplicationConnectionError = false;
				}
				else
				{
					// This code makes the next press of the final action button rerun this check
					// instead of linking.
					ErrorCode = ProviderErrorStatusEnum.AppNotInstalled;
					FinalActionButtonText = tryAgainText;
					PromptErrorText = string.Format(errorAppNotInstalledText, ApplicationName);
					AppErrorTitle = errorConnectionFailed;
					ShowApplicationConnectionError = true;
					CheckErrorCount();
				}
			}
		}

		/// <summary>
		/// Runs on every edit of the name box. If the user has changed the text away from the
		/// selected provider's name, the selection and all errors are cleared. The lists are then
		/// filtered by a case-insensitive prefix.
		/// </summary>
		private void Handle_AppNameTextChanged()
        {
			if (SelectedApplication != null && SelectedApplication.Name != ApplicationName)
			{
				SelectedApplication = null;
				AppSelected = false;
				FinalActionButtonText = linkAppText;
				ErrorCode = ProviderErrorStatusEnum.None;
				ShowApplicationNotFoundError = false;
				ShowApplicationConnectionError = false;
				ShowNetworkConenctionError = false;
			}
			// The length test uses the trimmed text, but the prefix match uses the raw text. For
			// example, "a" shows nothing, while "ab" lists every provider whose name starts with
			// "ab" in any case.
			if (ApplicationName.Trim().Length >= 2 && !AppSelected)
            {
				// OpenCab providers come before approved ones in the result. A provider present in
				// both lists appears twice.
				var list = _openCabProviders.Concat(_approvedProviders).Where(x => x.Name.ToLower().StartsWith(ApplicationName.ToLower())).ToList();
				FilteredList = list;
				RaisePropertyChanged(nameof(FilteredList));

                // An empty match shows the "not found" error in place of the list.
                if (FilteredList.Count > 0)
                {
                    ShowList = true;
                    ShowApplicationNotFoundError = false;
                }
                else
                {
                    ShowList = false;
                    ShowApplicationNotFoundError = true;
                }
            } else
            {
                ShowList = false;
                ShowApplicationNotFoundError = false;
            }
        }

        /// <summary>
        /// Switches from the intro prompt to the provider selector. When nothing has been filtered
        /// yet, the list is seeded with every provider, OpenCab first.
        /// </summary>
        private void SetupProviderSelection()
        {
            ShowSelector = true;
            AppSelected = false;
            
                // The setter raised its notification while the new list was still empty. The
                // explicit raise below publishes the items added afterwards.
                if (FilteredList.Count == 0)
                {
                FilteredList = new List<TelematicProviderConfiguration>();
                FilteredList.AddRange(_openCabProviders);
                FilteredList.AddRange(_approvedProviders);
                RaisePropertyChanged(nameof(FilteredList));
            }
            
            ShowPrompt = false;
            // Reapplies the current text, so an existing name of two or more characters
            // immediately narrows the list that was just seeded.
            Handle_AppNameTextChanged();
        }

        /// <summary>
        /// While an error is shown, this button acts as a cancel and returns to the intro prompt.
        /// Otherwise it leaves the page in the same way as Dismiss.
        /// </summary>
        private async Task SkipOrCancelClicked()
        {
			if (ShowApplicationNotFoundError || ShowApplicationConnectionError)
            {

                InitializeTextProperties();

            } else
            {
                await DismissClicked();
            }
        }

        private async Task DismissClicked()
        {
            // Records under TelematicsSelectedProviderName that no provider was chosen before the
            // page returns to the root.
            await _appSettingsService.SaveGlobalSetting("TelematicsSelectedProviderName", "NONE_SELECTED");
            await CoreMethods.PopToRoot(true);
        }

        private void NavigateToErrorPage(TelematicsIntegrationErrorType error)
        {
            telematicsIntegrationRouter.NavigateToErrorPage(error);
        }


        /// <summary>
        /// Because this is async void, any exception that escapes cannot be observed by the caller.
        /// The scan is therefore wrapped, and a failure resets the page.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			// This early return happens before the try block, so the finally below does not run
			// and isLoggingIn keeps its value.
			if (isLoggingIn)
			{
				return;
			}
			try
			{
				await ScanForProviders();
				// Refilters with the text already in the box, so a name typed before the scan
				// finished now matches the new lists.
				Handle_AppNameTextChanged();
			}
			catch (Exception ex)
			{
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                InitializeTextProperties();
			}
			finally
			{
				isLoggingIn = false;
			}
		}

        /// <summary>
        /// Hides the launch prompt and opens the provider's app, using its package name on Android
        /// and its deep link on every other platform. It then returns to the root page.
        /// SelectedApplication must be set, otherwise the exception sends the user to the general
        /// error page.
        /// </summary>
        async void LaunchTSPApp()
        {
            try
            {
				ShowLaunchPrompt = false;

				if (Device.RuntimePlatform == Device.Android)
                {
	                Log.ForContext("ReturnType", "Package")
		                .ForContext("ReturnValue", SelectedApplication.PackageName)
		                .Information("Launching TSP app");

					nativeInteractionService.LaunchThirdPartyApp(SelectedApplication.PackageName);
                }
                else
                {
	                Log.ForContext("ReturnType", "DeepLink")
		                .ForContext("ReturnValue", SelectedApplication.LaunchDeepLink)
		                .Information("Launching TSP app");

					await nativeInteractionService.LaunchRawUrl(SelectedApplication.LaunchDeepLink);
                }

                // The navigation is marshalled onto the main thread because execution after the
                // await may continue elsewhere.
                await Device.InvokeOnMainThreadAsync(async ()=> {
                    await CoreMethods.PopToRoot(true);
                });
            }
            catch (Exception e)
            {
                // As an async void method, it has to handle its own failures. Each failure is
                // reported and shown as the general integration error.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                NavigateToErrorPage(Core.Models.Enums.TelematicsIntegrationErrorType.General);
            }
        }
    }        
}
