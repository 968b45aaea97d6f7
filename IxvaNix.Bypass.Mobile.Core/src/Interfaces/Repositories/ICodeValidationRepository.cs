/*
 * Sends a code validation request to its backing source and returns the response.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    public interface ICodeValidationRepository
    {
        Task<CodeValidationResponse> ValidateCode(CodeValidationRequest validationRequest);
    }
}
