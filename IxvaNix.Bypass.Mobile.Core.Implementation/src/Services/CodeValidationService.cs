using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    /// <summary>
    /// Sends a sign-in code with the device password to the server, which creates the device user
    /// when the code is valid.
    /// </summary>
    public class CodeValidationService : ICodeValidationService
    {
        private readonly ICodeValidationRepository _codeValidationRepository;

        public CodeValidationService(ICodeValidationRepository codeValidationRepository)
        {
            _codeValidationRepository = codeValidationRepository;
        }

        public async Task<CodeValidationResponse> ValidateCode(string code, string devicePassword)
        {
            return await _codeValidationRepository.ValidateCode(new CodeValidationRequest(code, devicePassword));
        }
    }
}
