/*
 * Keeps the signed-in user's access token fresh from a repeating timer. Start creates the timer
 * only when none is running, and both life-cycle hooks just call Start, so the timer keeps running
 * through background and foreground until Stop disposes it. Each tick reads the current user and
 * skips unless the token needs refreshing. It then refreshes through the vehicle authentication
 * service when a telematics provider is configured, or through the authentication service
 * otherwise. A refusal that is neither a lost connection nor a cancellation exits driving mode and
 * posts the sign-out message on the main thread.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using FreshMvvm;
using Serilog;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.ApplicationLifeCycle
{
    public class AuthenticationBackgroundService : FreshBasePageModel, IAppLifeCycle
    {
        protected readonly IAuthenticationService AuthenticationService;
        private readonly IVehicleAuthenticationService vehiclAuthService;
        private readonly IAppSettingsService appSettingsService;
        private readonly IDrivingModeRouter _drivingModeRouter;
        private readonly IGeolocatorService _geolocatorService;

        public AuthenticationBackgroundService(IAuthenticationService authenticationService,
        IVehicleAuthenticationService vehiclAuthService, IAppSettingsService appSettingsService, IDrivingModeRouter drivingModeRouter,
        IGeolocatorService geolocatorService)
        {
            AuthenticationService = authenticationService;
            this.vehiclAuthService = vehiclAuthService;
            this.appSettingsService = appSettingsService;
            _drivingModeRouter = drivingModeRouter;
            _geolocatorService = geolocatorService;
        }

        private Timer _timer;

        public void Start() {
            // A live timer is kept and only a missing or cancelled one is replaced, so repeated
            // calls from OnBackground and OnForeground do not stack timers.
            if (_timer == null || _timer.IsCancellationRequested)
                _timer = new Timer(OnTick, null, 1000, 60000);
        }

        public void OnBackground() {
            Start();
        }

        public void OnForeground() {
            Start();
        }

        public void Stop() {
            _timer?.Dispose();
            _timer = null;
        }

        private async Task OnTick(object state)
        {
            var user = await AuthenticationService.GetCurrentUser();
            // No signed-in user, or a token that does not yet need refreshing, ends the tick
            // before any network call.
            if (user == null || !user.AccessTokenNeedsToBeRefreshed) return;

            try
            {
                Log.Information("Refreshing expiring token which expires at {ExpiresAt}",
                    user.AccessTokenValidUntil.ToString( "s"));

                // The timer's token is passed only to ReAuthenticate; the vehicle authentication
                // path takes no token.
                var ct = _timer.Token;
                
                var authResult = new Core.Security.AuthenticationResult();

                // The stored setting picks the path: a missing setting or a None value falls back
                // to ReAuthenticate. A value that is not a TelematicsProvider name makes
                // Enum.Parse throw, and the catch below logs it, so that tick neither refreshes
                // nor signs out.
                var providerSetting = await appSettingsService.GetGlobalSetting("TelematicsProvider");
                if (providerSetting != null && providerSetting.Value != null)
                {
                    var prov = (TelematicsProvider)Enum.Parse(typeof(TelematicsProvider), providerSetting.Value);
                    if (prov != TelematicsProvider.None)
                    {
                        authResult = await vehiclAuthService.Authenticate(user.MemberId, prov, true);
                    }
                    else
                    {
                        authResult = await AuthenticationService.ReAuthenticate(user, ct);     
                    }
                }
                else
                {
                    authResult = await AuthenticationService.ReAuthenticate(user, ct);
                }
                
                // A refused refresh ends the session: driving mode is left and the user is signed out
                // as from the toolbar. No connection or a cancelled tick tries again later.
                if (!authResult.IsAuthenticated && !authResult.IsNoInternetConnection)
                {
                    var isCancelled = authResult.IsDueToCancellation;
                    if (!isCancelled)
                    {
                        Log.Warning("Token refresh refused, signing out: {Error}", authResult.ErrorMessage);
                        await _drivingModeRouter.TryExitDrivingMode(false);
                        // The message is posted on the main thread, with the running App as
                        // sender.
                        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send((App)Application.Current, "TSP_SIGNOUT_REQUESTED"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error refreshing token");
            }
        }
    }
}
