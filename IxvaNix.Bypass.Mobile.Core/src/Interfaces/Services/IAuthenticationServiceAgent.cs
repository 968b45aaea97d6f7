/*
 * Requests tokens four ways: from a refresh token, with optional cancellation; from a username and
 * password, the OAuth resource owner password grant; for the mobile client itself; or from an
 * HMAC-signed provider request. Each returns an agent response.
 */
using IxvaNix.Bypass.Mobile.Core.Security;
using System.Threading;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models.VinPkce;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	public interface IAuthenticationServiceAgent
    {
		Task<AuthenticationAgentResponse> RequestRefreshToken(string refreshToken,
		                                                CancellationToken cancellationToken = default(CancellationToken));

		Task<AuthenticationAgentResponse> RequestResourceOwnerPassword(string username,
		                                                               string password);

		Task<AuthenticationAgentResponse> RequestMobileClientToken();


		Task<AuthenticationAgentResponse> RequestTspToken(HmacAuth auth);
    }
}
