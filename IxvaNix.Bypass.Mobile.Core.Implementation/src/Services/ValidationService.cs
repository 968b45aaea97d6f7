/*
 * Validates any object with the FluentValidation validator resolved for its type from the FreshIOC
 * container, or returns an empty ValidationResult when there is nothing to run.
 */
using FluentValidation;
using FluentValidation.Results;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using System;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class ValidationService : IValidationService
    {
        public async Task<ValidationResult> Validate<T>(T objectToValidate)
        {
            IValidator<T> validator = null;

            if(objectToValidate == null)
            {
                return new ValidationResult();
            }

            try
            {
                validator = FreshIOC.Container.Resolve<IValidator<T>>();

            }
            catch
            {
                // A null object or a type with no resolvable validator returns a result with no
                // errors, which reads as valid.
                return new ValidationResult();
            }

            return await validator.ValidateAsync(objectToValidate);
        }
    }
}
