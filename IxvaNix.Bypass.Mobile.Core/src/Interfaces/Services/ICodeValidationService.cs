/*
 * Validates a code together with a device password and returns the validation response.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface ICodeValidationService
    {
        Task<CodeValidationResponse> ValidateCode(string code, string devicePassword);
    }
}
