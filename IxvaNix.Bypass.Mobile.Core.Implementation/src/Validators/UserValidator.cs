using FluentValidation;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Resources;

namespace IxvaNix.Bypass.Mobile.Core.Validators
{
    /// <summary>
    /// The sign-in form's rules: a username, and a password of at least 8 characters.
    /// </summary>
    public class UserValidator : AbstractValidator<User>
    {
        public UserValidator()
        {
            RuleFor(user => user.Username).NotEmpty().WithMessage(AppResources.UserValidator_Error_UsernameRequired);
            RuleFor(user => user.Password).NotEmpty().WithMessage(AppResources.UserValidator_Error_PasswordRequired)
                                          .MinimumLength(8).WithMessage(AppResources.UserValidator_Error_PasswordLength);
        }
    }
}
