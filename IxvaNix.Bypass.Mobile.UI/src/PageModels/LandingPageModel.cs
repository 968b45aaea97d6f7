/*
 * Drives the landing screen that shows the assigned vehicle and starts a trip. Init and
 * ViewIsAppearing load the vehicle and its image into bindable properties. A permission check runs
 * on appearing and whenever the app returns to the foreground, and together with the vehicle check
 * it decides whether the start-trip button shows. Starting a trip first checks the app version.
 * For the PPMobile provider it then checks and claims username and vehicle sessions, caching their
 * statuses in fields, before handing the vehicle to the driving-mode router. The busy flag is
 * lowered before any prompt is pushed.
 */
using FFImageLoading.Svg.Forms;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using Serilog;
using System;
using System.IO;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
   /// <summary>
   /// Holds the injected services in readonly fields and exposes bindable state through properties
   /// whose setters raise change notification only when the value actually changes.
   /// </summary>
   public class LandingPageModel : BasePageModel
    {

        #region Fields

        private readonly IAppSettingsService _appSettingsService;
        private readonly IVehicleService _vehicleService;
        private readonly IMultipleDeviceService _multiDeviceService;
        private readonly IPermissionsUIService _permissionsUIService;
        private readonly IDrivingModeRouter _drivingModeRouter;
        private readonly IAppVersionService _appVersionService;

        // session check cache
        private SessionStatusType _usernameStatus;
        /// <summary>
        /// Written by CheckSessionStatus and read by OnStartTrip to choose between showing an
        /// error, prompting the user or claiming the session.
        /// </summary>
        private SessionStatusType _vehicleStatus;
        /// <summary>
        /// True when CheckForVehicle last found an assigned vehicle; the permission check combines
        /// it with the error flag to show or hide the start button.
        /// </summary>
        private bool _hasAssignedVehicle;
        private readonly IAppLifeCycleService _appLifeCycleService;
        private readonly INativeInteractionService _nativeInteractionService;
        private readonly ITSPIntegrationService _tspIntegrationService;
        #endregion
        /// <summary>
        /// The settings service comes from the shared core services rather than its own parameter,
        /// and the notification scheduler goes only to the base class.
        /// </summary>
        public LandingPageModel(
            ICoreServices coreServices,
            IVehicleService vehicleService,
            INotificationScheduler notificatonScheduler,
            IMultipleDeviceService multiDeviceService,
            IPermissionsUIService permissionsUIService,
            IDrivingModeRouter drivingModeRouter,
            IAppVersionService appVersionService,
            IAppLifeCycleService appLifeCycleService,
            INativeInteractionService nativeInteractionService,
            ITSPIntegrationService tspIntegrationService) : base(coreServices, notificatonScheduler)
        {
            _appSettingsService = _coreServices.AppSettingsService;
            _vehicleService = vehicleService;
            _multiDeviceService = multiDeviceService;
            _permissionsUIService = permissionsUIService;
            _drivingModeRouter = drivingModeRouter;
            _appVersionService = appVersionService;
            _appLifeCycleService = appLifeCycleService;
            _nativeInteractionService = nativeInteractionService;
            _tspIntegrationService = tspIntegrationService;

            // Captured here so the provider is set before Init runs; Init reads it again from the
            // integration service.
            _provider = _tspIntegrationService.Provider;

            // The change-vehicle and start-trip commands have a can-execute predicate that reads
            // IsBusy; the pop-up and permission commands have none.
            ChangeVehicleCommand = new Command(async () => await OnChangeVehicleCommand(), () => !IsBusy);
            StartTripCommand = new Command(async () => await OnStartTrip(), () => !IsBusy);
            PopUpClickCommand = new Command(async () => await OnPopUpClick());
            CheckPermissionsCommand = new Command(async () => await RequestAppPermission());

            // This subscription makes OnForeground rerun the permission check each time the
            // life-cycle service raises OnForegrounded.
            _appLifeCycleService.OnForegrounded += OnForeground;
        }

        /// <summary>
        /// Removes the handler added in the constructor when the instance is finalized.
        /// </summary>
        ~LandingPageModel()
        {
            _appLifeCycleService.OnForegrounded -= OnForeground;
        }

        private async Task OnChangeVehicleCommand()
        {
            await CoreMethods.PushPageModel<SelectVehiclePageModel>(animate: true);
        }

        #region Lifecycle

        /// <summary>
        /// Runs when the page model is pushed. The provider is reread before the base Init so the
        /// branches below see the integration service's current value.
        /// </summary>
        public override async void Init(object initData)
        {
            Title=AppResources.Vehicle;

            _provider = _tspIntegrationService.Provider;
            base.Init(initData);

            Vehicle assignedVehicle;
            // A Vehicle passed as init data is first assigned through the vehicle service and then
            // shown; with no init data the stored assignment is read instead.
            if (initData != null)
            {
                assignedVehicle = initData as Vehicle;
                await _vehicleService.Assign(assignedVehicle);
            }
            else
            {
                assignedVehicle = await _vehicleService.GetAssigned();
            }

            // Geotab with no vehicle or no VIN fills placeholder texts, hides the start button and
            // returns early, so no image lookup happens and the busy flag is never raised on this
            // path.
            if (_provider == TelematicsProvider.Geotab && (assignedVehicle == null || assignedVehicle.Vin == null))
            {
                ShowVin = true;
                ChangeVehicleEnabled = false;
                IsStartTripButtonVisible = false;
                PlateNumber = "Not Found";
                Vin = "No Vehicle Associated";
                NoImageAvailable = true;
                return;
            }

            // Every other provider except PPMobile shows the VIN, locks vehicle changes and keys
            // the image by VIN; with no assigned vehicle Vin stays null, which also skips the
            // image lookup below.
            if (_provider != TelematicsProvider.PPMobile)
            {
                Vin = assignedVehicle?.Vin;
                ShowVin = true;
                ChangeVehicleEnabled = false;
                NoImageAvailable = true;
                VehicleImageId = Vin;
            }
            else
            {
                // PPMobile keys the image by base state followed by plate, for example "TX" and
                // "ABC123" give "TXABC123"; string concatenation never yields null, so on this
                // path the lookup below always runs.
                PlateNumber = assignedVehicle?.LicensePlate;
                BaseState = assignedVehicle?.BaseState;
                VehicleImageId = BaseState + PlateNumber;
            }

            SetBusyFlag(true);
            if (VehicleImageId != null)
            {
                // The bytes are wrapped in a MemoryStream that the stream factory closes over, so
                // every call to the factory returns that same stream instance.
                byte[] imageData = await _vehicleService.GetVehicleImage(VehicleImageId);
                if (imageData != null)
                {
                    var imageSource = new MemoryStream(imageData);
                    item_Image = Xamarin.Forms.ImageSource.FromStream(() => imageSource);
                    NoImageAvailable = false;
                }
                else
                {
                    // No bytes means no stored image, so the placeholder is shown and
                    // NoImageAvailable is set true.
                    TruckPlaceholderImage = SvgImageSource.FromFile("truck_placeholder.png");
                    NoImageAvailable = true;
                }
            }
            SetBusyFlag(false);
        }
        /// <summary>
        /// Runs each time the view appears. It clears the permission error and shows the start
        /// button first, then lets CheckForVehicle hide it again and refresh _hasAssignedVehicle.
        /// After that it reloads the image for whatever VehicleImageId Init left and starts the
        /// permission check.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            SetBusyFlag(true);
            ShowPermissionsError = false;
            IsStartTripButtonVisible = true;
            await CheckForVehicle();
            if (VehicleImageId != null)
            {
                byte[] imageData = await _vehicleService.GetVehicleImage(VehicleImageId);
                if (imageData != null)
                {
                    var imageSource = new MemoryStream(imageData);
                    item_Image = Xamarin.Forms.ImageSource.FromStream(() => imageSource);
                    NoImageAvailable = false;
                }
                else
                {
                    TruckPlaceholderImage = SvgImageSource.FromFile("truck_placeholder.svg");
                    NoImageAvailable = true;
                }
            }
            // LoopCheckAllPermissions is async void and not awaited, so the busy flag below is
            // cleared while its permission queries may still be pending; its finally block sets
            // the final button visibility.
            LoopCheckAllPermissions();
            SetBusyFlag(false);
        }

        /// <summary>
        /// Checks permissions in a fixed order and keeps only the first missing one: notifications,
        /// then location, then draw-over. Draw-over is checked only when the current TSP
        /// configuration lists SystemAlertWindow as required. For example, with notifications
        /// granted and location denied, draw-over is never queried and the location message is
        /// shown.
        /// </summary>
        private async void LoopCheckAllPermissions()
        {
            try
            {
                var currentTsp = _tspIntegrationService.CurrentTSP;
                ShowPermissionsError = false;
                PermissionErrorText = null;

                var pushPermissionResult = await _permissionsUIService.IsPermissionGranted(PPPermissions.Notification);
                string errorMessage = "";
                if (!pushPermissionResult)
                {
                    errorMessage = "Please enable push notifications.";
                }
                else
                {
                    var location = await _permissionsUIService.IsPermissionGranted(PPPermissions.Location);

                    if (!location)
                    {
                        errorMessage = "Please enable location permissions.";
                    }
                    else
                    {
                        // Comparing with true makes a missing TSP, configuration or permission
                        // list count as not required, so the draw-over query is skipped.
                        if (currentTsp?.Configuration?.RequiredPermissions?.Contains(PPPermissions.SystemAlertWindow) == true &&
                            !await _permissionsUIService.IsPermissionGranted(PPPermissions.SystemAlertWindow))
                        {
                            errorMessage = "Please enable draw over permissions.";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    PermissionErrorText = errorMessage;
                    ShowPermissionsError = true;
                    IsStartTripButtonVisible = false;
                }
                else
                {
                    PermissionErrorText = null;
                    ShowPermissionsError = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the current provider name, or "None" when no TSP is
                // set, and not rethrown; because this method is async void, no caller observes
                // them.
                Log.Error(ex, $"Error checking permissions for tsp {_tspIntegrationService?.CurrentTSP?.TelematicsProvider.ToString() ?? "None"}");
            }
            finally
            {
                // The button's visibility is always derived from the permission error and the
                // vehicle check here, whatever path was taken above.
                IsStartTripButtonVisible = !(ShowPermissionsError) && _hasAssignedVehicle;
                // The setter only notifies on change, so raising explicitly here sends the
                // notification even when the value is unchanged.
                RaisePropertyChanged(nameof(IsStartTripButtonVisible));
            }
        }

        /// <summary>
        /// Gates a trip start behind the version check and, for PPMobile, the session checks. Any
        /// gate that shows an error or a prompt returns without presenting the driving interface.
        /// </summary>
        private async Task OnStartTrip()
        {
            IsErrorMessageVisible = false;
            SetBusyFlag(true);
            try
            {
                await _appVersionService.FetchFromServer();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error fetching app version from server");
                // If we can't connect, we'll continue anyway and hope for the best.
            }
            var checkResult = await _appVersionService.CheckDeviceVersion();
            // A critically outdated version always stops here behind the minimum-required prompt,
            // whether or not the fetch above succeeded.
            if (checkResult == AppVersionCheck.DeviceVersionCriticallyOutdated)
            {
                SetBusyFlag(false);
                await CoreMethods.PushSessionPopupPageModel<MinimumRequiredVersionPromptPageModel>(null, animate: true);
                return;
            }
            else if (checkResult == AppVersionCheck.DeviceVersionOutdated)
            {
                // An outdated but usable version shows the recommended-update prompt at most once
                // per local calendar day. Both timestamps are cut to local dates, so a prompt at
                // 23:50 followed by a start at 00:05 gives a difference of one day, and the prompt
                // shows again.
                var lastNotificationDate = await _appVersionService.GetLastNotificationTimestamp();
                var lastNotificationTimestamp = lastNotificationDate.ToLocalTime().Date;
                var currentTimestamp = DateTime.Now.Date;
                var difference = currentTimestamp - lastNotificationTimestamp;

                if (difference.Days >= 1)
                {
                    // Stamping now before the prompt means that when the continue handler reruns
                    // OnStartTrip, the difference is zero days and the flow goes straight past
                    // this check.
                    await _appVersionService.SetLastNotificationTimestampAsync(DateTimeOffset.Now);
                    SetBusyFlag(false);

                    await CoreMethods.PushSessionPopupPageModel<MinimumRecommendedVersionPromptPageModel>(new EventHandler<PromptSelectionEventArguments>(OnPromptContinue), animate: true);
                    return;
                }
            }
            SetBusyFlag(true);
            if (_tspIntegrationService.Provider == TelematicsProvider.PPMobile)
            {
                SetBusyFlag(true);
                bool sessionCheck = await CheckSessionStatus();
                // A failed lookup, or an Error or Unknown status for either session, aborts with a
                // connectivity message and leaves the sessions unclaimed.
                if (
                    !sessionCheck
                    || _usernameStatus == SessionStatusType.Error
                    || _usernameStatus == SessionStatusType.Unknown
                    || _vehicleStatus == SessionStatusType.Error
                    || _vehicleStatus == SessionStatusType.Unknown
                    )
                {
                    IsErrorMessageVisible = true;
                    ErrorText = "An error occurred attempting to fetch the status of your username and license plate.  Please ensure you have internet connectivity";
                    SetBusyFlag(false);
                    return;
                }
                // A username session in use elsewhere asks the user; Cancel aborts, and any other
                // result carries on to the vehicle check and the claims.
                if (_usernameStatus == SessionStatusType.InUse)
                {
                    SetBusyFlag(false);
                    var result = await CoreMethods.PushSessionPopupPageModelAndAwaitResult<UsernameSessionInUsePromptPageModel>(true);
                    if (result == PromptSelection.Cancel)
                    {
                        return;
                    }
                }

                // Same rule for the vehicle session; both prompts can appear in turn when both
                // sessions are in use.
                if (_vehicleStatus == SessionStatusType.InUse)
                {
                    SetBusyFlag(false);
                    var result = await CoreMethods.PushSessionPopupPageModelAndAwaitResult<VehicleSessionInUsePromptPageModel>(true);
                    if (result == PromptSelection.Cancel)
                    {
                        return;
                    }
                }

                try
                {
                    SetBusyFlag(true);

                    // Sessions this device already holds are not claimed again; only the others
                    // are.
                    if (_usernameStatus != SessionStatusType.InUseByThisDevice)
                        await _multiDeviceService.ClaimUsernameSession();
                    if (_vehicleStatus != SessionStatusType.InUseByThisDevice)
                        await _multiDeviceService.ClaimVehicleSession(PlateNumber, BaseState);

                }
                catch
                {
                    // A failed claim shows an error and returns; the finally block still clears
                    // the busy flag. A username claim that succeeded before a failed vehicle claim
                    // is not released here.
                    IsErrorMessageVisible = true;
                    ErrorText = "An error occurred attempting to create a driving session for your username and license plate.  Please ensure you have internet connectivity";
                    return;
                }
                finally
                {
                    SetBusyFlag(false);
                }
            }

            // The vehicle service and router are resolved from the container here instead of using
            // the injected fields, and the assigned vehicle is reread from storage before being
            // handed to the router.
            var vehicleService = FreshIOC.Container.Resolve<IVehicleService>();
            var drivingModeRouter = FreshIOC.Container.Resolve<IDrivingModeRouter>();
            var vehicle = await vehicleService.GetAssigned();

            SetBusyFlag(false);

            // only present the interface if not already in driving mode
            var inDrivingMode = await drivingModeRouter.CheckIsInDrivingMode();
            if (!inDrivingMode)
            {
                await drivingModeRouter.PresentDrivingModeInterface(vehicle, _tspIntegrationService.CurrentTSP);
            }
        }

        /// <summary>
        /// Handler the recommended-version prompt receives for the user's choice. It reruns the
        /// whole start-trip flow on the main thread, where the timestamp just written keeps the
        /// prompt from showing a second time that day.
        /// </summary>
        private void OnPromptContinue(object sender, PromptSelectionEventArguments e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await OnStartTrip();
            });
        }

        /// <summary>
        /// Releases any sessions for the current plate first, logging and ignoring failures, then
        /// makes up to two attempts to read both statuses into the cache fields. It returns true as
        /// soon as one attempt completes. If both attempts throw, it returns false and the fields
        /// keep whatever they held before. For example, a first attempt that throws is reported to
        /// App Center Crashes, and if the second succeeds the method returns true.
        /// </summary>
        private async Task<bool> CheckSessionStatus()
        {
            bool retVal = false;
            int retryCount = 0;

            try
            {
                await _multiDeviceService.ReleaseAllSessions(PlateNumber, BaseState);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error releasing all sessions");
            }

            while (retryCount < 2 && !(retVal))
            {
                retryCount++;
                try
                {
                    // Both requests are started before either is awaited, so the two lookups run
                    // concurrently.
                    var usernameCheckTask = _multiDeviceService.IsUsernameSessionAvailable();
                    var vehicleCheckTask = _multiDeviceService.IsVehicleSessionAvailable(PlateNumber, BaseState);
                    _usernameStatus = await usernameCheckTask;
                    _vehicleStatus = await vehicleCheckTask;
                    retVal = true;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    retVal = false;
                }
            }

            return retVal;
        }

        private async Task OnPermissionPopupClick()
        {
            PopUpClickCommand = new Command(async () => await OnPopUpClick());
            await App.MainNavigationContainer.Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Closes the top popup, then presents driving mode with a vehicle built only from the
        /// current plate and base state, without the version or session checks of OnStartTrip.
        /// </summary>
        private async Task OnPopUpClick()
        {
            await App.MainNavigationContainer.Navigation.PopPopupAsync();
            var vehicle = new Vehicle { LicensePlate = PlateNumber, BaseState = BaseState };
            await _drivingModeRouter.PresentDrivingModeInterface(vehicle, _tspIntegrationService.CurrentTSP);
        }

        /// <summary>
        /// Refreshes _hasAssignedVehicle, which LoopCheckAllPermissions reads to decide button
        /// visibility. With no assigned vehicle it shows placeholder text and locks vehicle
        /// changes; an assigned vehicle leaves the displayed fields as they were.
        /// </summary>
        private async Task CheckForVehicle()
        {
            var assignedVehicle = await _vehicleService.GetAssigned();
            _hasAssignedVehicle = assignedVehicle != null;

            if (assignedVehicle == null)
            {
                Vin = "Not Found";
                IsStartTripButtonVisible = false;
                ShowVin = true;
                ChangeVehicleEnabled = false;
            }
        }
        #endregion

        #region Forground Event

        /// <summary>
        /// Reruns the permission check on return to the foreground, reusing the cached
        /// _hasAssignedVehicle because the vehicle is not checked again here.
        /// </summary>
        public void OnForeground()
        {
            LoopCheckAllPermissions();
        }

        /// <summary>
        /// Passes the current TSP configuration, or null when no TSP is set. The banner text is not
        /// updated here; it changes on the next permission check.
        /// </summary>
        private async Task RequestAppPermission()
        {
            await _permissionsUIService.EnsureRequiredPermissions(
                _tspIntegrationService.CurrentTSP?.Configuration, showUISettings: false, continueOnDeny: true);
        }
        #endregion

        #region Properties

        private bool noImageAvailable;
        /// <summary>
        /// True whenever the placeholder should show instead of a loaded vehicle image; like every
        /// setter in this region, it returns early when the value is unchanged.
        /// </summary>
        public bool NoImageAvailable
        {
            get
            {
                return noImageAvailable;
            }
            set
            {
                if (noImageAvailable == value)
                {
                    return;
                }
                noImageAvailable = value;
                RaisePropertyChanged(nameof(NoImageAvailable));
            }
        }

        private ImageSource itemImage;
        /// <summary>
        /// Image built from the fetched bytes; it is set only when bytes come back, so a fetch that
        /// returns none leaves the previous image in place.
        /// </summary>
        public ImageSource item_Image
        {
            get
            {
                return itemImage;
            }
            set
            {
                if (object.Equals(itemImage, value))
                {
                    return;
                }
                itemImage = value;
                RaisePropertyChanged(nameof(item_Image));
            }
        }

        /// <summary>
        /// Set from a file name only when no image bytes were returned.
        /// </summary>
        private SvgImageSource truckPlaceholderImage;
        public SvgImageSource TruckPlaceholderImage
        {
            get
            {
                return truckPlaceholderImage;
            }
            set
            {
                if (object.Equals(truckPlaceholderImage, value))
                {
                    return;
                }
                truckPlaceholderImage = value;
                RaisePropertyChanged(nameof(TruckPlaceholderImage));
            }
        }

        private Command changeVehicleCommand;
        public Command ChangeVehicleCommand
        {
            get
            {
                return changeVehicleCommand;
            }
            set
            {
                if (object.Equals(changeVehicleCommand, value))
                {
                    return;
                }
                changeVehicleCommand = value;
                RaisePropertyChanged(nameof(ChangeVehicleCommand));
            }
        }

        private Command startTripCommand;
        public Command StartTripCommand
        {
            get
            {
                return startTripCommand;
            }
            set
            {
                if (object.Equals(startTripCommand, value))
                {
                    return;
                }
                startTripCommand = value;
                RaisePropertyChanged(nameof(StartTripCommand));
            }
        }

        private Command offlineSyncCommand;
        public Command OfflineSyncCommand
        {
            get
            {
                return offlineSyncCommand;
            }
            set
            {
                if (object.Equals(offlineSyncCommand, value))
                {
                    return;
                }
                offlineSyncCommand = value;
                RaisePropertyChanged(nameof(OfflineSyncCommand));
            }
        }

        private Command popUpClickCommand;
        public Command PopUpClickCommand
        {
            get
            {
                return popUpClickCommand;
            }
            set
            {
                if (object.Equals(popUpClickCommand, value))
                {
                    return;
                }
                popUpClickCommand = value;
                RaisePropertyChanged(nameof(PopUpClickCommand));
            }
        }

        private Command checkPermissionsCommand;
        public Command CheckPermissionsCommand
        {
            get
            {
                return checkPermissionsCommand;
            }
            set
            {
                if (object.Equals(checkPermissionsCommand, value))
                {
                    return;
                }
                checkPermissionsCommand = value;
                RaisePropertyChanged(nameof(CheckPermissionsCommand));
            }
        }

        private string deviceId;
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                if (string.Equals(deviceId, value, StringComparison.Ordinal))
                {
                    return;
                }
                deviceId = value;
                RaisePropertyChanged(nameof(DeviceId));
            }
        }

        private bool showDeviceId;
        public bool ShowDeviceId
        {
            get
            {
                return showDeviceId;
            }
            set
            {
                if (showDeviceId == value)
                {
                    return;
                }
                showDeviceId = value;
                RaisePropertyChanged(nameof(ShowDeviceId));
            }
        }

        private string plateNumber;
        /// <summary>
        /// Plate and base state identify the vehicle for the session checks, claims and releases,
        /// and on the PPMobile path their concatenation is the image id.
        /// </summary>
        public string PlateNumber
        {
            get
            {
                return plateNumber;
            }
            set
            {
                if (string.Equals(plateNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                plateNumber = value;
                RaisePropertyChanged(nameof(PlateNumber));
            }
        }

        private string baseState;
        public string BaseState
        {
            get
            {
                return baseState;
            }
            set
            {
                if (string.Equals(baseState, value, StringComparison.Ordinal))
                {
                    return;
                }
                baseState = value;
                RaisePropertyChanged(nameof(BaseState));
            }
        }

        private string vin;
        public string Vin
        {
            get
            {
                return vin;
            }
            set
            {
                if (string.Equals(vin, value, StringComparison.Ordinal))
                {
                    return;
                }
                vin = value;
                RaisePropertyChanged(nameof(Vin));
            }
        }

        private string vehicleImageId;
        /// <summary>
        /// Assigned only in Init; ViewIsAppearing reuses it, so a null id there skips the image
        /// reload.
        /// </summary>
        public string VehicleImageId
        {
            get
            {
                return vehicleImageId;
            }
            set
            {
                if (string.Equals(vehicleImageId, value, StringComparison.Ordinal))
                {
                    return;
                }
                vehicleImageId = value;
                RaisePropertyChanged(nameof(VehicleImageId));
            }
        }

        private bool showVin;
        public bool ShowVin
        {
            get
            {
                return showVin;
            }
            set
            {
                if (showVin == value)
                {
                    return;
                }
                showVin = value;
                RaisePropertyChanged(nameof(ShowVin));
            }
        }

        /// <summary>
        /// Starts true, so the change-vehicle control stays enabled unless a branch in Init or
        /// CheckForVehicle turns it off; nothing in this class turns it back on.
        /// </summary>
        private bool changeVehicleEnabled = true;
        public bool ChangeVehicleEnabled
        {
            get
            {
                return changeVehicleEnabled;
            }
            set
            {
                if (changeVehicleEnabled == value)
                {
                    return;
                }
                changeVehicleEnabled = value;
                RaisePropertyChanged(nameof(ChangeVehicleEnabled));
            }
        }

        private bool isStartTripButtonVisible;
        /// <summary>
        /// Written from several places; after each permission check its final value is computed in
        /// that method's finally block from ShowPermissionsError and _hasAssignedVehicle.
        /// </summary>
        public bool IsStartTripButtonVisible
        {
            get
            {
                return isStartTripButtonVisible;
            }
            set
            {
                if (isStartTripButtonVisible == value)
                {
                    return;
                }
                isStartTripButtonVisible = value;
                RaisePropertyChanged(nameof(IsStartTripButtonVisible));
            }
        }

        private IxvaNix.Bypass.Mobile.Core.Models.Prompt _prompt;

        public IxvaNix.Bypass.Mobile.Core.Models.Prompt Prompt
        {
            get
            {
                return _prompt;
            }
            set
            {
                if (object.Equals(_prompt, value))
                {
                    return;
                }
                _prompt = value;
                RaisePropertyChanged(nameof(Prompt));
            }
        }

        private bool showPermissionsError;
        /// <summary>
        /// Set true only when a permission check found a missing permission, and cleared at the
        /// start of each check and on each appearance.
        /// </summary>
        public bool ShowPermissionsError
        {
            get
            {
                return showPermissionsError;
            }
            set
            {
                if (showPermissionsError == value)
                {
                    return;
                }
                showPermissionsError = value;
                RaisePropertyChanged(nameof(ShowPermissionsError));
            }
        }

        private string permissionErrorText;
        /// <summary>
        /// Holds the single message for the first missing permission, or null when none is missing.
        /// </summary>
        public string PermissionErrorText
        {
            get
            {
                return permissionErrorText;
            }
            set
            {
                if (string.Equals(permissionErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                permissionErrorText = value;
                RaisePropertyChanged(nameof(PermissionErrorText));
            }
        }

        /// <summary>
        /// Provider captured from the integration service in the constructor and in Init and used
        /// for Init's display branches; OnStartTrip reads the service's Provider directly instead.
        /// </summary>
        private TelematicsProvider _provider;
        #endregion
    }
}
