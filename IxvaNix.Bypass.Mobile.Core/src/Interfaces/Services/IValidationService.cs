/*
 * Contract that asynchronously validates an object of any type, returning a FluentValidation
 * result with its failures.
 */
using FluentValidation.Results;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    public interface IValidationService
    {
        Task<ValidationResult> Validate<T>(T objectToValidate);
    }

}
