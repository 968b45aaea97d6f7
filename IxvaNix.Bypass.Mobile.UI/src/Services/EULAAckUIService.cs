/*
 * Decides whether the current user must see the EULA page and records an acceptance. Checks run in
 * order: location collection turned off, no logged-in user, the "{ALLUSERS}" username, then a
 * saved per-user acceptance. Any of these returns true without showing a page. Otherwise the page
 * is pushed and its model's result is awaited. On acceptance, the device's IPv4 address and the
 * app version are posted to the server. The local "EulaAccepted" setting is saved only when that
 * post succeeds, so any other outcome prompts the user again at the next check.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Security;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Services
{
    public class EULAAckUIService : IEULAAckUIService
    {
        private readonly IAppSettingsService _appSettingsService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAppVersionService _appVersionService;
        private readonly IEulaAckRepository _eulaRepository;

        public EULAAckUIService(
            IAppSettingsService appSettingsService,
            IAuthenticationService authenticationService,
            IAppVersionService appVersionService,
            IEulaAckRepository eulaRepository)
        {
            _appSettingsService = appSettingsService;
            _authenticationService = authenticationService;
            _appVersionService = appVersionService;
            _eulaRepository = eulaRepository;
        }

        /// <summary>
        /// Returns true when no prompt is needed, when the user accepts, and also on any exception.
        /// It returns false only when the page result is anything other than true, and in that case
        /// the page is left on the navigation stack.
        /// </summary>
        public async Task<bool> CheckForEulaAcceptance()
        {
            try
            {
                //get the current user
                var user = await _authenticationService.GetCurrentUser();

                // When the global LocationCollection setting is off, the EULA is never prompted.
                var bGpsCollection = await IsGPSCollectionTurnedOff();
                if (bGpsCollection)
                {
                    return true;
                }

                if (user == null)
                {
                    // they can't accept the EULA anyway without logging in.
                    return true;
                }

                if (user.Username == "{ALLUSERS}")
                { return true; }

                var username = user.Username == "{ALLUSERS}" ? user.MemberId : user.Username;

                var alreadyAccepted = await HasAlreadyAcceptedEula(username);
                if (alreadyAccepted)
                {
                    // user already accepted EULA, so don't check anymore
                    return true;
                }

                var model = FreshIOC.Container.Resolve<EulaAcceptancePageModel>();

                var eulaPage = new EulaAcceptancePage(model);

                // navigate to the EULA page
                await Application.Current.MainPage.Navigation.PushAsync(eulaPage, false);
                // Completes only when the page model reports the user's choice.
                var result  = await model.GetResult();

                if (result is true)
                {
                    var appVersion = await _appVersionService.GetCurrentAppVersion();
                    // If no address is found, nothing is posted and nothing is saved, so the
                    // prompt returns next time.
                    var ipAddress = GetLocalAddress();

                    // Only send data to the server if we get an IP address
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        var eulaInfo = new EulaAckInfo
                        {
                            IpAddress = ipAddress,
                            AppVersion = appVersion
                        };

                        // if the username is {ALLUSERS}, then we know this is a "Guest" login, so we include Vin and TspProvider instead
                        if (user.Username == "{ALLUSERS}")
                        {
                            eulaInfo.Vin = user.MemberId;
                            eulaInfo.TspProvider = user.ExternalProvider;                        
                        }
                        else
                        {
                            eulaInfo.EmailAddress = user.EmailAddress;
                            eulaInfo.FirstName = user.FirstName;
                            eulaInfo.LastName = user.LastName;                        
                        }
                        var response = await _eulaRepository.PostAcknowledgmentInfo(eulaInfo);

                        // if the service returns true, we can save settings that we have accepted, if it returns false, it will be caught next time the app is opened.
                        if (response)
                        {
                            // Stored as the string "True", keyed by username, which
                            // HasAlreadyAcceptedEula reads back.
                            await _appSettingsService.SaveUserSetting("EulaAccepted", true.ToString(), username);
                        }
                    }
                    // The page is removed whether or not the server post succeeded.
                    Application.Current.MainPage.Navigation.RemovePage(eulaPage);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error checking for EULA Acceptance");
                // Errors resolve to true so that app flow continues past the check.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only an explicit false for LocationCollection counts as turned off.
        /// </summary>
        private async Task<bool> IsGPSCollectionTurnedOff()
        {
            var systemLocationCollection = await AppSettingHelper.AsBoolean(_appSettingsService.GetGlobalSetting("LocationCollection"));

            return systemLocationCollection == false;
        }
        /// <summary>
        /// Only an exact true for the user's EulaAccepted setting counts as accepted.
        /// </summary>
        private async Task<bool> HasAlreadyAcceptedEula(string username)
        {
            var eulaAccepted = await AppSettingHelper.AsBoolean(_appSettingsService.GetUserSetting("EulaAccepted", username));

            return eulaAccepted == true;
        }

        /// <summary>
        /// Returns the first IPv4 unicast address on the first non-loopback interface, in
        /// enumeration order. It returns null when there is none or when enumeration throws.
        /// </summary>
        private string GetLocalAddress()
        {
            try
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                
                foreach (var adapter in networkInterfaces)
                {
                    Log.Debug($"interface name = {adapter.Name}  description = {adapter.Description}  interface type = {adapter.NetworkInterfaceType}");
            
                    var properties = adapter.GetIPProperties();
                    foreach (var ip in properties.UnicastAddresses)
                    {
                        // we only care about IPv4, and not going to loopback here
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork
                            && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            var ipAddress = ip.Address.ToString();

                            Log.Debug($"ipAddress = {ipAddress}");

                            return ipAddress;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error obtaining IP address from Device for EULA");
            }

            return null;
        }
    }
}
