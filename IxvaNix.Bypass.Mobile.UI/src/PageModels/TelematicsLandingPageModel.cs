/*
 * Page model for the vehicle landing screen of the telematics flow. When the page appears it reads
 * the VIN from the telematics service, registers that vehicle as a cellular device, and starts
 * driving mode either straight away when navigated with true or after the user confirms a safety
 * prompt. Prompt and PopUpClickCommand are set together before a PromptPage built from this model
 * is pushed, so the popup's text and button action depend on the branch taken in OnStartTrip. The
 * VIN is fetched only while Vin is empty, so once found it is reused on later appearances.
 */
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.Telematics.Core.Interfaces;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class TelematicsLandingPageModel : BasePageModel
    {
        private bool _noImageAvailable;
        private IAppSettingsService _appSettingsService;
        private IVehicleService _vehicleService;
        private IMultipleDeviceService _multiDeviceService;
        ITelematicsDriverService _driverService;
        ITelematicsVehicleService _telematicVehicleService;
        private IDrivingModeRouter _drivingModeRouter;
        private ImageSource _item_Image;
        private Command _startTripCommand;
        private Command _offlineSyncCommand;
        private Command _popUpClickCommand;
        private string _vehicleTitle;
        private string _vin;
        private string _zonarUserName;
        private Prompt _prompt;
        /// <summary>
        /// Set from a bool passed to Init and cleared in ViewIsAppearing before use, so the
        /// automatic start happens once per such navigation.
        /// </summary>
        private bool _startDrivingModeAtLaunch = false;

        public bool NoImageAvailable
        {
            get => _noImageAvailable;
            set
            {
                if (_noImageAvailable == value)
                {
                    return;
                }

                _noImageAvailable = value;
                RaisePropertyChanged(nameof(NoImageAvailable));
            }
        }

        public ImageSource item_Image
        {
            get => _item_Image;
            set
            {
                if (Equals(_item_Image, value))
                {
                    return;
                }

                _item_Image = value;
                RaisePropertyChanged(nameof(item_Image));
            }
        }

        public Command StartTripCommand
        {
            get => _startTripCommand;
            set
            {
                if (Equals(_startTripCommand, value))
                {
                    return;
                }

                _startTripCommand = value;
                RaisePropertyChanged(nameof(StartTripCommand));
            }
        }

        public Command OfflineSyncCommand
        {
            get => _offlineSyncCommand;
            set
            {
                if (Equals(_offlineSyncCommand, value))
                {
                    return;
                }

                _offlineSyncCommand = value;
                RaisePropertyChanged(nameof(OfflineSyncCommand));
            }
        }

        public Command PopUpClickCommand
        {
            get => _popUpClickCommand;
            set
            {
                if (Equals(_popUpClickCommand, value))
                {
                    return;
                }

                _popUpClickCommand = value;
                RaisePropertyChanged(nameof(PopUpClickCommand));
            }
        }

        public string VehicleTitle
        {
            get => _vehicleTitle;
            set
            {
                if (string.Equals(_vehicleTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vehicleTitle = value;
                RaisePropertyChanged(nameof(VehicleTitle));
            }
        }

        public string Vin
        {
            get => _vin;
            set
            {
                if (string.Equals(_vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vin = value;
                RaisePropertyChanged(nameof(Vin));
            }
        }

        public string ZonarUserName
        {
            get => _zonarUserName;
            set
            {
                if (string.Equals(_zonarUserName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zonarUserName = value;
                RaisePropertyChanged(nameof(ZonarUserName));
            }
        }

        public Prompt Prompt
        {
            get => _prompt;
            set
            {
                if (Equals(_prompt, value))
                {
                    return;
                }

                _prompt = value;
                RaisePropertyChanged(nameof(Prompt));
            }
        }

        public bool StartDrivingModeAtLaunch
        {
            get => _startDrivingModeAtLaunch;
            set
            {
                if (_startDrivingModeAtLaunch == value)
                {
                    return;
                }

                _startDrivingModeAtLaunch = value;
                RaisePropertyChanged(nameof(StartDrivingModeAtLaunch));
            }
        }

        public TelematicsLandingPageModel(ICoreServices coreServices,
                                          IVehicleService vehicleService,
                                          INotificationScheduler notificatonScheduler,
                                          IMultipleDeviceService multiDeviceService,
                                          ITelematicsDriverService driverService,
                                          ITelematicsVehicleService telematicVehicleService,
                                          IDrivingModeRouter drivingModeRouter) : base(coreServices, notificatonScheduler)
        {
            _appSettingsService = _coreServices.AppSettingsService;
            _vehicleService = vehicleService;
            _multiDeviceService = multiDeviceService;
            _driverService = driverService;
            _telematicVehicleService = telematicVehicleService;
            _drivingModeRouter = drivingModeRouter;

            // PopUpClickCommand starts as the close-and-launch action and is swapped by
            // OnStartTrip depending on the login state.
            StartTripCommand = new Command(async () => await OnStartTrip(), () => !IsBusy);
            PopUpClickCommand = new Command(async () => await OnPopUpClick());
        }

        public override void Init(object initData)
        {
            Title = AppResources.Vehicle;
            NoImageAvailable = true;

            base.Init(initData);

            // Only a bool changes the flag; any other init data keeps the previous value.
            if(initData is bool)
            {
                StartDrivingModeAtLaunch = (bool)initData;
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Busy is raised only around the VIN lookup; a VIN already held from an earlier
            // appearance skips the telematics call entirely.
            SetBusyFlag(true);
            if (string.IsNullOrEmpty(Vin))
            {
                Vehicle vehicle = await GetTelematicsVehicle();
                // A null vehicle leaves Vin null, so the lookup is tried again on the next
                // appearance.
                Vin = vehicle?.Vin;
            }
            SetBusyFlag(false);
            if(StartDrivingModeAtLaunch)
            {
                // Cleared before starting so a later appearance of this page shows the landing
                // screen instead of launching again.
                StartDrivingModeAtLaunch = false;
                // Passing true skips every prompt: with no VIN or no login nothing happens,
                // otherwise driving mode opens directly.
                await OnStartTrip(true);
            }
            else
            { 
                // Base appearance handling, the user name and the image refresh run only on this
                // branch, not when driving mode starts at launch.
                base.ViewIsAppearing(sender, e);
                ZonarUserName = _coreServices.AuthenticationService.CurrentUser?.DisplayName;
                SetBusyFlag(true);
                await RefreshImage();
                SetBusyFlag(false);
            }           
        }

        /// <summary>
        /// Reads the VIN from the telematics service and, when it is non-empty, assigns a Cellular
        /// vehicle with it through the vehicle service. An empty VIN, or an exception from either
        /// call, yields null, so an Assign failure also discards a VIN that was read.
        /// </summary>
        private async Task<Vehicle> GetTelematicsVehicle()
        {
            try
            {
                string vin = await _telematicVehicleService.GetVin();
                if (!string.IsNullOrEmpty(vin))
                {
                    Vehicle vehicle = new Vehicle
                    {
                        Vin = vin,
                        DeviceType = DeviceType.Cellular
                    };
                    await _vehicleService.Assign(vehicle);
                    return vehicle;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private async Task OnStartTrip(bool skipWarningPromptsBeforeStarting = false)
        {
            // Clears busy on entry, so a call from ViewIsAppearing or from the command never
            // leaves the page busy.
            SetBusyFlag(false);
            // Without a VIN the trip cannot start; only the interactive path tells the user why.
            if (String.IsNullOrEmpty(Vin))
            {
                if (!skipWarningPromptsBeforeStarting)
                {
                    Prompt = new Prompt { SubTitle = "VIN cannot be retrieved, please contact your admin.", Text = "OK" };
                    await App.MainNavigationContainer.Navigation.PushPopupAsync(new PromptPage(this), false);
                }
                return;
            }
 
            // Blocks on the driver service's login check through AsyncHelper.RunSync before
            // branching.
            var isLoggedIn = AsyncHelper.RunSync(() => _driverService.IsLoggedIn());

            // Three outcomes: not logged in shows a login prompt whose button only closes the
            // popup; logged in with prompts shows the safety warning whose button launches driving
            // mode; logged in with prompts skipped launches immediately.
            if (!isLoggedIn)
            {
                if (!skipWarningPromptsBeforeStarting)
                {
                    Prompt = new Prompt
                    {
                        SubTitle = "Please login to Zonar system before attempting to set IxvaNix MOTION in Driving Mode.",
                        Text = "OK"
                    };
                    // The button action is swapped so closing this prompt does not start driving
                    // mode.
                    PopUpClickCommand = new Command(async () => await OnNoTelematicsUserPopUpClick());
                    await App.MainNavigationContainer.Navigation.PushPopupAsync(new PromptPage(this), false);
                }
            }
            else if (!skipWarningPromptsBeforeStarting)
            {
                Prompt = new Prompt
                {
                    SubTitle = "Do not attempt to interact with this application or input information while operating a motor vehicle. Failure to follow these guidelines could lead to an accident resulting in death or serious injury to you or others.",
                    Text = "OK"
                };
                // Set back to the launching action, since an earlier not-logged-in prompt may have
                // replaced it.
                PopUpClickCommand = new Command(async () => await OnPopUpClick());
                await App.MainNavigationContainer.Navigation.PushPopupAsync(new PromptPage(this), false);
            }
            else
            {
                await LaunchDrivingModePage();
            }
        }


        private async Task OnPopUpClick()
        {
            // Closes the prompt first, then presents driving mode for the current VIN.
            await App.MainNavigationContainer.Navigation.PopPopupAsync(true);
            await LaunchDrivingModePage();
        }

        /// <summary>
        /// Builds a vehicle with only the VIN set and empty plate and state strings, and presents
        /// driving mode for it only when Vin is non-empty, passing null as the second argument.
        /// </summary>
        private async Task LaunchDrivingModePage()
        {
            var vehicle = new Vehicle { Vin = Vin, LicensePlate = string.Empty, BaseState = string.Empty };
            if (!String.IsNullOrEmpty(Vin))
            {                
                await _drivingModeRouter.PresentDrivingModeInterface(vehicle, null);
            }
        }

        private async Task OnNoTelematicsUserPopUpClick()
        {
            await App.MainNavigationContainer.Navigation.PopPopupAsync(true);
        }

        /// <summary>
        /// Always marks the image as unavailable and returns an already completed task, so the
        /// await in ViewIsAppearing finishes at once.
        /// </summary>
        private Task RefreshImage()
        {
            NoImageAvailable = true;
            return Task.FromResult(true);
        }
    }
}
