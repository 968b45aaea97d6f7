/*
 * Runs the driving-mode screen. The constructor subscribes to GPS-chip and connectivity events.
 * Init resolves the vehicle's plate and state, enables or stops the _uxCamService, and subscribes
 * to the alerts-cleared message. Each ViewIsAppearing rechecks the VIN setting, connection, theme,
 * permissions and device sessions, then announces the page through MessagingCenter. The plate and
 * state captured in Init are shared by the appearing session check, the release on session
 * rejection and the release when the page is popped. The popped handler removes the event and
 * session-rejection subscriptions made earlier.
 */
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Routing;
using IxvaNix.Bypass.Mobile.UI.Helpers;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core;
using Rg.Plugins.Popup.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
	public class DrivingModePageModel : OrientationAwareBasePageModel
	{
		#region private fields
		/// <summary>
		/// False while the device is treated as offline, which shows the no-connection image; set
		/// only by CheckConnection and ConnectivityLost.
		/// </summary>
		bool _hideNoConnectionImage;

		IOfflineSyncManager<SiteSync> _siteSyncManager;
		ISiteListenerService _siteListenerService;
		INotificationScheduler _notificationScheduler;
		IMultipleDeviceService _multipleDeviceService;
	    IAlertsListenerService _alertsListenerService;
	    IPermissionsUIService _permissionsUIService;
		readonly IRemoteConfigurationService _remoteConfigurationService;
		readonly IUxCamService _uxCamService;
		IAppSettingsService _settingsService;
		IGeolocationUpdateService _locationUpdateService;
		ILocalNotificationManager _localNotificationManager;
		readonly INativeInteractionService _nativeInteractionService;
		readonly IDrivingModeRouter _drivingModeRouter;
		readonly ITSPIntegrationService _tspIntegrationService;
		/// <summary>
		/// Set in Init from the passed or assigned vehicle and used to check and release vehicle
		/// sessions; while null, the release on pop is skipped.
		/// </summary>
		string _plate;
		string _state;
		Vehicle currentVehicle;
		/// <summary>
		/// Cached by CheckThemeMode so ConnectivityLost can reapply the no-connection theme without
		/// rereading settings; holds the enum's default value until then.
		/// </summary>
		NighttimeMode nighttimeMode;

		/// <summary>
		/// Set by the DRIVING_MODE_ALERTS_CLEARED message and reset by the next ViewIsAppearing
		/// that gets past its early checks, which sends the after-alerts-cleared message once.
		/// </summary>
		bool _isViewIsAppearingAfterAlertsCleared;
		#endregion

		#region properties
		public bool HideNoConnectionImage
	    {
	        get { return _hideNoConnectionImage; }
	        private set
	        {
	            if (_hideNoConnectionImage == value)
	                return;

	            _hideNoConnectionImage = value;
	            RaisePropertyChanged(nameof(HideNoConnectionImage));
	        }
	    }

		Prompt _prompt;
		public Prompt Prompt
		{
			get { return _prompt; }
			set
			{
				if(Equals(_prompt, value))
					return;
				_prompt = value;
				RaisePropertyChanged(nameof(Prompt));
			}
		}

		Command _popUpClickCommand;
		public Command PopUpClickCommand
		{
			get { return _popUpClickCommand; }
			set
			{
				if(Equals(_popUpClickCommand, value))
					return;
				_popUpClickCommand = value;
				RaisePropertyChanged(nameof(PopUpClickCommand));
			}
		}
		ICommand _backNavigationCommand;
		public ICommand BackNavigiationCommand
		{
			get { return _backNavigationCommand; }
			set
			{
				if(Equals(_backNavigationCommand, value))
					return;
				_backNavigationCommand = value;
				RaisePropertyChanged(nameof(BackNavigiationCommand));
			}
		}
		#endregion
		/// <summary>
		/// True until a ViewIsAppearing runs to its end, so DRIVING_MODE_PAGE_OPENED is sent only
		/// on that appearance; Init sets it back to true and the early returns in ViewIsAppearing
		/// leave it unchanged.
		/// </summary>
		bool _isInitialViewIsAppearing = true;

		#region constructors

		public DrivingModePageModel(IMultipleDeviceService multipleDeviceService, ICoreServices coreServices, IOfflineSyncManager<SiteSync> siteSyncManager, ISiteListenerService siteListenerService,
			INotificationScheduler notificatonScheduler, IAlertsListenerService alertsListenerService, IPermissionsUIService permissionsUIService,
			IRemoteConfigurationService remoteConfigurationService, IUxCamService uxCamService, IAppSettingsService settingsService, ILocalNotificationManager localNotificationManager,
			INativeInteractionService nativeInteractionService, IDrivingModeRouter drivingModeRouter, ITSPIntegrationService tspIntegrationService)
			: base(coreServices, notificatonScheduler)
		{

			_siteSyncManager = siteSyncManager;
			_siteListenerService = siteListenerService;
			_notificationScheduler = notificatonScheduler;
			_multipleDeviceService = multipleDeviceService;
			_alertsListenerService = alertsListenerService;
			_permissionsUIService = permissionsUIService;
			_remoteConfigurationService = remoteConfigurationService;
			_uxCamService = uxCamService;
			_settingsService = settingsService;
			_localNotificationManager = localNotificationManager;
			_nativeInteractionService = nativeInteractionService;
			_drivingModeRouter = drivingModeRouter;
			_tspIntegrationService = tspIntegrationService;
			// Resolved from the Xamarin.Forms DependencyService rather than injected; the
			// GpsChipNotFound handler added below is removed in the popped handler.
			_locationUpdateService = DependencyService.Get<IGeolocationUpdateService>();
			PageWasPopped += DrivingModePageModel_PageWasPopped;
			_locationUpdateService.GpsChipNotFound += OnGpsChipNotFound;
			Connectivity.ConnectivityChanged += ConnectivityLost;

			// The task is discarded because the Command delegate is synchronous; pushing the exit
			// popup is not awaited by the command.
			BackNavigiationCommand = new Command(() =>
			{
			    _ = BackNavigationClicked();
			});
			
		}

        /// <summary>
        /// When the instance is finalized, drops the alerts-cleared subscription made in Init.
        /// </summary>
        ~DrivingModePageModel()
		{
			MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED");
		}

		/// <summary>
		/// Tells the router the page closed, then drops the GPS, connectivity and session-rejection
		/// subscriptions before releasing sessions for the captured plate and state.
		/// </summary>
		private async void DrivingModePageModel_PageWasPopped(object sender, EventArgs e)
		{
			//Call the DRIVING_MODE_PAGE_CLOSED due to user pressing back button
			MessagingCenter.Send(_drivingModeRouter, "DRIVING_MODE_PAGE_CLOSED");

			_locationUpdateService.GpsChipNotFound -= OnGpsChipNotFound;
			Connectivity.ConnectivityChanged -= ConnectivityLost;

			MessagingCenter.Unsubscribe<IMultipleDeviceService>(this, "Messages.Notification.UsernameSessionRejected");
			MessagingCenter.Unsubscribe<IMultipleDeviceService>(this, "Messages.Notification.VehicleSessionRejected");

			// Release failures are logged at debug level only and do not escape this async void
			// handler.
			try
			{
				if (_plate != null && _state != null)
				{
					await _multipleDeviceService.ReleaseAllSessions(_plate, _state)
						.ContinueWith(AsyncHelper.LogContinuationExceptions);
				}
			}
			catch
			{
				Log.Debug("Error occurred releasing sessions");
			}
		}

	    #endregion

		/// <summary>
		/// Remote configuration is refreshed first so the UxCamFeature settings read below are
		/// current. A Vehicle in initData supplies plate and state; any other value, including
		/// null, falls back to the assigned vehicle.
		/// </summary>
		public override async void Init(object initData)
		{
			Title = AppResources.Login_Title;
			base.Init(initData);
			await _remoteConfigurationService.Refresh();
			_isInitialViewIsAppearing = true;

			currentVehicle = initData as Vehicle;
			if (currentVehicle != null)
			{
				_plate = currentVehicle.LicensePlate;
				_state = currentVehicle.BaseState;
			}
			else
			{
				// Blocks until the assigned vehicle is fetched, so plate and state are set before
				// the rest of Init runs.
				AsyncHelper.RunSync(async () =>
				{
					currentVehicle = await _coreServices.VehicleService.GetAssigned();
					_plate = currentVehicle.LicensePlate;
					_state = currentVehicle.BaseState;
				});
			}
			
			// With no telematics provider the service is stopped. Otherwise the UxCamFeature
			// setting decides, by provider name, whether to tag with the vehicle's VIN and
			// provider or stop the service.
			if (_tspIntegrationService.Provider == TelematicsProvider.None)
			{
				_uxCamService.StopCamService(true); ;
			}
			else
			{
				var uxCamSettings = await _remoteConfigurationService.GetAsync<UxCamSettings>("UxCamFeature");
				bool allow = uxCamSettings.AmIEnabledForUse(_tspIntegrationService.Provider.ToString());

				if (allow)
				{
					_uxCamService.SetUserInfo(currentVehicle.Vin, _tspIntegrationService.Provider.ToString());
				}
				else
				{
					_uxCamService.StopCamService(true);
				}
			}

			// Unsubscribing first keeps repeated Init calls from registering the alerts-cleared
			// handler twice.
			MessagingCenter.Unsubscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED");
			MessagingCenter.Subscribe<IDrivingModeRouter>(this, "DRIVING_MODE_ALERTS_CLEARED", _ =>
			{
				_isViewIsAppearingAfterAlertsCleared = true;

			});
			
		}
		/// <summary>
		/// The busy flag is set here and cleared only after the session check. The early returns
		/// (missing VIN with a provider, missing permissions) hand control to the router without
		/// clearing it.
		/// </summary>
		protected override async void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);

			Log.Verbose("DrivingModePageModel ViewIsAppearing isViewIsAppearingAfterAlertsCleared: {IsViewIsAppearingAfterAlertsCleared} isInitialViewAppearing {isInitialViewAppearing}", _isViewIsAppearingAfterAlertsCleared, _isInitialViewIsAppearing);
			SetBusyFlag(true);

			var vinSetting = await _settingsService.GetGlobalSetting(AppConstants.Settings.Vin);

			// When a telematics provider is set, a missing or blank VIN setting exits driving mode
			// before any other check.
			if (_tspIntegrationService.Provider != TelematicsProvider.None)
			{
				if (string.IsNullOrWhiteSpace(vinSetting?.Value))
				{
					await _drivingModeRouter.ExitDrivingMode();
					return;
				}
			}

			CheckConnection();

			// Also caches the theme mode for later connectivity changes.
			await CheckThemeMode();

			//Check if permissions are allowed, if not navigate user to Driving Mode Entry
			bool allPermissionsGranted = await _permissionsUIService.IsAllPermissionGranted(_tspIntegrationService.CurrentTSP?.Configuration);
			if (!allPermissionsGranted)
			{
				await _drivingModeRouter.TryExitDrivingMode();
				return;
			}
			//Only show Popup for Session Rejection if current page is Driving Mode
			MessagingCenter.Unsubscribe<IMultipleDeviceService>(this, "Messages.Notification.UsernameSessionRejected");
			MessagingCenter.Unsubscribe<IMultipleDeviceService>(this, "Messages.Notification.VehicleSessionRejected");

			// Unsubscribing before subscribing keeps one handler per message across repeated
			// appearances; the popped handler removes them.
			MessagingCenter.Subscribe<IMultipleDeviceService>(this, "Messages.Notification.UsernameSessionRejected", OnUsernameSessionRejected);
			MessagingCenter.Subscribe<IMultipleDeviceService>(this, "Messages.Notification.VehicleSessionRejected", OnVehicleSessionRejected);

			// Both statuses default to Available, so a failed check or empty plate/state counts as
			// not rejected. The vehicle check needs both plate and state non-empty; the username
			// check runs unless the vehicle check throws.
			SessionStatusType vehicleSationStatus = SessionStatusType.Available;
			SessionStatusType userSationStatus = SessionStatusType.Available;
			try
			{
				if (!string.IsNullOrEmpty(_plate) && !string.IsNullOrEmpty(_state))
				{
					vehicleSationStatus = await _multipleDeviceService.IsVehicleSessionAvailable(_plate, _state);
				}
				userSationStatus = await _multipleDeviceService.IsUsernameSessionAvailable();

			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error checking session status for vehicle plate {Plate} and state {State}", _plate, _state);
			}
			// Either rejection releases sessions and queues a pop of this page, but the method
			// still continues to start the refresh service and send the opened messages.
			if (vehicleSationStatus == SessionStatusType.Rejected || userSationStatus == SessionStatusType.Rejected)
			{
				await OnSessionRejected();
			}
			await _remoteConfigurationService.StartRefreshService();
			SetBusyFlag(false);

			try
			{
				// Second connectivity check through the Connectivity plugin, which also sets the
				// internet-not-available error text; CheckConnection above sets visibility only.
				if (!CrossConnectivity.Current.IsConnected)
				{
					ErrorText = AppResources.Internet_Not_Available;
					IsErrorMessageVisible = true;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error checking connectivity");
			}

			if (_isViewIsAppearingAfterAlertsCleared)
			{
				MessagingCenter.Send(_drivingModeRouter, "DRIVING_MODE_PAGE_OPENED_AFTER_ALERTS_CLEARED");
				_isViewIsAppearingAfterAlertsCleared = false;
			}

			if (_isInitialViewIsAppearing)
			{
				MessagingCenter.Send(_drivingModeRouter, "DRIVING_MODE_PAGE_OPENED");
			}

			_isInitialViewIsAppearing = false;
		}

		private async Task BackNavigationClicked()
		{
			//Call for popup
			await PopupNavigation.Instance.PushAsync(new ExitDrivingModeModal(), true);
		}

		private async void OnVehicleSessionRejected(IMultipleDeviceService obj)
		{
			await OnSessionRejected();
		}

		private async void OnUsernameSessionRejected(IMultipleDeviceService obj)
		{
			await OnSessionRejected();
		}

		/// <summary>
		/// Shared by both rejection messages and the appearing check: releases all sessions for the
		/// current plate and state and logs failures, then pops this page model without a modal and
		/// with animation.
		/// </summary>
		private async Task OnSessionRejected()
		{
			SetBusyFlag(true);
			try
			{
				await _multipleDeviceService.ReleaseAllSessions(_plate, _state);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error releasing sessions");
			}

			SetBusyFlag(false);

			// The pop is queued on the UI thread, so this method returns before navigation
			// happens.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await CoreMethods.PopPageModel(false, true);
			});


		}

		/// <summary>
		/// Reapplies the no-connection theme from the cached mode, then treats None or Local-only
		/// access as offline (image shown, error visible) and any other access as online.
		/// </summary>
		private void ConnectivityLost(object sender, ConnectivityChangedEventArgs args)
		{
			ThemeHelper.SetNoConnectionTheme(nighttimeMode.ToString());
	        if (args.NetworkAccess == NetworkAccess.None ||
				args.NetworkAccess == NetworkAccess.Local)
	        {
	            HideNoConnectionImage = false;
	            IsErrorMessageVisible = true;
				return;
			}
	        
			HideNoConnectionImage = true;
	        IsErrorMessageVisible = false;
		}

		/// <summary>
		/// Unlike ConnectivityLost, only NetworkAccess.None counts as offline here, so Local-only
		/// access shows as connected on appearing.
		/// </summary>
		protected override void CheckConnection()
	    {
	        if (Connectivity.NetworkAccess == NetworkAccess.None)
	        {
				IsErrorMessageVisible = true;
	            HideNoConnectionImage = false;

				return;
			}

			IsErrorMessageVisible = false;
	        HideNoConnectionImage = true;
		}

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			// Resets the app-wide push-notification flag whenever this page disappears.
			App.IsPushNotificationSent = false;
			base.ViewIsDisappearing(sender, e);
		}

        private async Task CheckThemeMode()
        {
			NighttimeMode nighttimeMode = NighttimeMode.Automatic;
			var themeSetting = await _settingsService.GetGlobalSetting("NighttimeModeValue");
			// A missing setting, null value or unparsable text falls back to Automatic;
			// Enum.TryParse leaves the default in the variable on failure, so Automatic is set
			// explicitly.
			if (themeSetting == null || themeSetting.Value == null || !Enum.TryParse(themeSetting.Value, out nighttimeMode))
			{
				nighttimeMode = NighttimeMode.Automatic;
			}

			ThemeHelper.SetNoConnectionTheme(nighttimeMode.ToString());
			this.nighttimeMode = nighttimeMode;
		}

		private async void OnGpsChipNotFound(object sender, EventArgs args)
		{
			// The first tap runs OnPermissionPopupClick, which swaps in OnPopUpClick before
			// closing the popup, so a later tap only closes a popup.
			PopUpClickCommand = new Command(async () =>
			{
				await OnPermissionPopupClick();
			});

			Prompt = new Prompt()
			{
				SubTitle = "IxvaNix Mobile requires GPS in order to function.  There was not a GPS found on your device.  Please login on a device that has GPS functionality.",
				Text = "OK",
			};

			// Awaiting the push waits for the popup to be shown, not for the tap, so the page pop
			// below runs right after.
			await App.MainNavigationContainer.Navigation.PushPopupAsync(new PromptPage(this), false);

			await CoreMethods.PopPageModel(false, true);
		}

		private async Task OnPermissionPopupClick()
		{
			PopUpClickCommand = new Command(async () =>
			{
				await OnPopUpClick();
			});

			await App.MainNavigationContainer.Navigation.PopPopupAsync();
		}

		private async Task OnPopUpClick()
		{
			await App.MainNavigationContainer.Navigation.PopPopupAsync();
		}
	}
}
