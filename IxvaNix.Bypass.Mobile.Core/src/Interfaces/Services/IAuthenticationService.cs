using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;
using IxvaNix.Bypass.Mobile.Core.Security;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	/// <summary>
	/// Handles every way of signing in and the current user.
	/// </summary>
	public interface IAuthenticationService
    {
		MobileClient MobileClient { get; set; }

		/// <summary>
		/// The signed-in user, or null.
		/// </summary>
		ApplicationUser CurrentUser { get; }

		Task<ApplicationUser> GetCurrentUser();
		void SetCurrentUser(ApplicationUser user);
		
		/// <summary>
		/// Authenticates the specified user.
		/// </summary>
		/// <returns>The auth result.</returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password or vin for OpenCab and TSP integration.</param>
		Task<AuthenticationResult> Authenticate(string username, 
		                                               string password);
		
		/// <summary>
		/// Tells whether saved credentials exist for the user.
		/// </summary>
		Task<bool> HasPersistedCredentialsForAsync(string username);
		/// <summary>
		/// Signs in the app itself, with no user credentials.
		/// </summary>
		Task<AuthenticationResult> AuthenticateMobileClient();
			
		Task<AuthenticationResult> AuthenticateDevice(string username, 
			string password);

		/// <summary>
		/// Signs in a TSP through an HMAC and an API key.
		/// </summary>
		Task<AuthenticationResult> AuthenticateTsp(HmacAuth hmacAuth, string apiKey);
		
		/// <summary>
		/// Removes the saved credentials for that user.
		/// </summary>
		void DeletePersistedCredentialsFor(string username);

		/// <summary>
		/// Reauthenticates an ApplicationUser if its AccessToken is expired.
		/// </summary>
		/// <returns>The auth result.</returns>
		/// <param name="applicationUser">Application user.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		Task<AuthenticationResult> ReAuthenticate(ApplicationUser applicationUser,
		                                                 CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Instructs the client to re-issue its device credentials and re-authenticate.
		/// This is required when a District is swapping providers or switching from WB to RNS.
		/// </summary>
		/// <returns></returns>
		Task<bool> SignIn(string username);

		/// <summary>
		/// Authenticates the device without a user account.
		/// </summary>
		/// <returns>The device.</returns>
		Task<AuthenticationResult> SignInDevice(string username, string password = null);

		/// <summary>
		/// Signs the user out of the cache and un-distributes them from the system.
		/// </summary>
		/// <returns>The user.</returns>
		Task SignOut();

		/// <summary>
		/// Signs in with the session of a Geotab launch link.
		/// </summary>
		Task<AuthenticationResult> AuthenticateWithGeotab(string sessionId);
	}
}
