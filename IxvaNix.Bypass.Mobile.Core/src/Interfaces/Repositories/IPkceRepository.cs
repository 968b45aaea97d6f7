/*
 * PKCE authorization in two steps: InitAuth starts the exchange, and Challenge submits the code
 * challenge and returns a provider API key.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;

public interface IPkceRepository
{
    public Task<PkceInitResp> InitAuth(PkceInitReq initReq);
    public Task<TspApiKey> Challenge(CodeChallenge codeChallenge);
}
