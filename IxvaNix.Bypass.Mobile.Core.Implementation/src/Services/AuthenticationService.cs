using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using Newtonsoft.Json;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Security;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Holds the signed-in user and the app's own token, and gets both from the token endpoint
    /// through the agent. A user signed in with a password (or a sign-in code) is kept in secure
    /// storage under its username and becomes the LastLoginUsername, so the next start can sign in
    /// again without the password. Failures come back as AuthenticationResult, never as exceptions.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IAuthenticationServiceAgent _agent;
        private readonly IAppSettingsService _appSettingsService;

        public AuthenticationService(IAuthenticationServiceAgent agent, IAppSettingsService appSettingsService)
        {
            _agent = agent;
            _appSettingsService = appSettingsService;
        }

        public MobileClient MobileClient { get; set; }

        public ApplicationUser CurrentUser { get; private set; }

        /// <summary>
        /// The platform's store, looked up when needed so the service can be built before it is
        /// registered.
        /// </summary>
        private static ISecureStorageService SecureStorage => FreshIOC.Container.Resolve<ISecureStorageService>();

        public Task<ApplicationUser> GetCurrentUser()
        {
            return Task.FromResult(CurrentUser);
        }

        public void SetCurrentUser(ApplicationUser user)
        {
            CurrentUser = user;
        }

        public async Task<AuthenticationResult> Authenticate(string username, string password)
        {
            var result = await AuthenticateDevice(username, password);

            if (result.IsAuthenticated)
            {
                SecureStorage.Store(new PersistedCredentials { User = CurrentUser });
                await _appSettingsService.SaveGlobalSetting(AppSettingName.LastLoginUsername.ToString(), CurrentUser.Username);
            }

            return result;
        }

        public Task<bool> HasPersistedCredentialsForAsync(string username)
        {
            return Task.FromResult(SecureStorage.Contains(PersistedCredentials.KeyFor(username)));
        }

        public async Task<AuthenticationResult> AuthenticateMobileClient()
        {
            return await RequestToken(_agent.RequestMobileClientToken, response =>
            {
                MobileClient = new MobileClient
                {
                    AccessToken = response.AccessToken,
                    AccessTokenValidUntil = DateTime.UtcNow.AddSeconds(response.ExpiresIn)
                };
            });
        }

        /// <summary>
        /// Signs the user in for this run only; Authenticate also keeps the user.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateDevice(string username, string password)
        {
            return await RequestToken(() => _agent.RequestResourceOwnerPassword(username, password),
                                      response => SetCurrentUser(ToUser(response, null)));
        }

        /// <summary>
        /// Fills in Nonce, RequestTs and HmacHash: HMAC-SHA256 keyed with the API key over
        /// TspId + DeviceId + Vin + Nonce + RequestTs, in Base64. The user is "{ALLUSERS}" with
        /// the VIN as MemberId and is not kept.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateTsp(HmacAuth hmacAuth, string apiKey)
        {
            hmacAuth.Nonce = Guid.NewGuid().ToString("N");
            hmacAuth.RequestTs = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(apiKey)))
            {
                var message = hmacAuth.TspId + hmacAuth.DeviceId + hmacAuth.Vin + hmacAuth.Nonce + hmacAuth.RequestTs;
                hmacAuth.HmacHash = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
            }

            return await RequestToken(() => _agent.RequestTspToken(hmacAuth),
                                      response => SetCurrentUser(ToUser(response, null)));
        }

        public void DeletePersistedCredentialsFor(string username)
        {
            SecureStorage.Delete(PersistedCredentials.KeyFor(username));
        }

        /// <summary>
        /// Swaps the user's refresh token for a new access token and keeps the renewed user; a
        /// reply without a refresh token keeps the old one.
        /// </summary>
        public async Task<AuthenticationResult> ReAuthenticate(ApplicationUser applicationUser,
                                                               CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(applicationUser?.RefreshToken))
            {
                return new AuthenticationResult { ErrorMessage = "There is no refresh token to sign in again with." };
            }

            return await RequestToken(() => _agent.RequestRefreshToken(applicationUser.RefreshToken, cancellationToken), response =>
            {
                SetCurrentUser(ToUser(response, applicationUser.RefreshToken));
                SecureStorage.Store(new PersistedCredentials { User = CurrentUser });
            });
        }

        /// <summary>
        /// Takes the kept user as the current one, and renews its token when it is about to
        /// expire. False when nothing was kept for that username or the renewal failed.
        /// </summary>
        public async Task<bool> SignIn(string username)
        {
            var user = SecureStorage.Retrieve<PersistedCredentials>(PersistedCredentials.KeyFor(username))?.User;
            if (user == null)
            {
                return false;
            }

            SetCurrentUser(user);

            return !user.AccessTokenNeedsToBeRefreshed || (await ReAuthenticate(user)).IsAuthenticated;
        }

        /// <summary>
        /// The username and password come from a validated sign-in code.
        /// </summary>
        public Task<AuthenticationResult> SignInDevice(string username, string password = null)
        {
            return Authenticate(username, password);
        }

        /// <summary>
        /// Forgets the current user and what was kept for it.
        /// </summary>
        public Task SignOut()
        {
            if (CurrentUser?.Username != null)
            {
                DeletePersistedCredentialsFor(CurrentUser.Username);
            }

            SetCurrentUser(null);

            return Task.CompletedTask;
        }

        public Task<AuthenticationResult> AuthenticateWithGeotab(string sessionId)
        {
            return Task.FromResult(new AuthenticationResult { ErrorMessage = "The sign-in service has no grant for a Geotab session." });
        }

        /// <summary>
        /// Runs one token request and, when a token came back, hands the reply to onSuccess.
        /// </summary>
        private static async Task<AuthenticationResult> RequestToken(Func<Task<AuthenticationAgentResponse>> request,
                                                                     Action<AuthenticationAgentResponse> onSuccess)
        {
            try
            {
                var response = await request();

                if (string.IsNullOrEmpty(response.AccessToken))
                {
                    Log.Warning("Token request refused: {error}", response.Error);
                    return new AuthenticationResult { ErrorMessage = response.ErrorDescription ?? response.Error };
                }

                onSuccess(response);

                return new AuthenticationResult { IsAuthenticated = true };
            }
            catch (OperationCanceledException)
            {
                return new AuthenticationResult { IsDueToCancellation = true };
            }
            catch (HttpRequestException ex)
            {
                Log.Warning(ex, "Token endpoint not reachable");
                return new AuthenticationResult { IsNoInternetConnection = true, ErrorMessage = AppResources.Internet_Not_Available };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error requesting a token");
                return new AuthenticationResult { ErrorMessage = ex.Message };
            }
        }

        private static ApplicationUser ToUser(AuthenticationAgentResponse response, string previousRefreshToken)
        {
            return new ApplicationUser
            {
                Username = response.Username,
                AccessToken = response.AccessToken,
                AccessTokenValidUntil = DateTime.UtcNow.AddSeconds(response.ExpiresIn),
                RefreshToken = response.RefreshToken ?? previousRefreshToken,
                EmailAddress = response.Email,
                FirstName = response.FirstName,
                LastName = response.LastName,
                MemberId = response.MemberId,
                ExternalProvider = response.ExternalProvider
            };
        }

        /// <summary>
        /// A signed-in user as kept in secure storage, as JSON, under a key made from its username.
        /// </summary>
        private class PersistedCredentials : ISecureObject
        {
            public ApplicationUser User { get; set; }

            public string Key => KeyFor(User.Username);

            public static string KeyFor(string username) => "Credentials." + username.ToLowerInvariant();

            public bool Decode(byte[] encodedData)
            {
                User = JsonConvert.DeserializeObject<ApplicationUser>(Encoding.UTF8.GetString(encodedData));
                return User != null;
            }

            public byte[] Encode()
            {
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(User));
            }
        }
    }
}
