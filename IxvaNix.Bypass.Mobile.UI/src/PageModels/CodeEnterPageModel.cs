/*
 * Checks a sign-in code typed by the user and, if it passes, replaces the current login popup with
 * a CodeInitializationPage that carries the normalized code. SubmitCodeCommand runs SubmitCode,
 * which calls ValidateEnteredCode. On failure, ValidateEnteredCode sets ErrorText and returns
 * false, and SubmitCode turns that into ShowErrorMessage so the view can show the message.
 * Validation writes the lowercased, trimmed code straight into _code without going through the
 * Code setter. The Code getter then returns the normalized text, but no change notification is
 * raised for it.
 */
using Plugin.DeviceInfo;
using Plugin.Media.Abstractions;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.UI.Helpers;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class CodeEnterPageModel : OrientationAwareBasePageModel
    {
        /// <summary>
        /// Kept only so it can be handed to the next page. The base constructor also receives the
        /// same scheduler.
        /// </summary>
        private INotificationScheduler _scheduler;
        private Command _submitCode;
        private string _code;
        private string _errorText;
        private bool _showErrorMessage; 

        public Command SubmitCodeCommand
        {
            get => _submitCode;
            set
            {
                // Like the other setters, this notifies the view only when the value actually
                // changes, so assigning the same command again raises no event.
                if (Equals(_submitCode, value))
                {
                    return;
                }

                _submitCode = value;
                RaisePropertyChanged();
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal)) return;
                _errorText = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set
            {
                if (_showErrorMessage == value)
                {
                    return;
                }
                _showErrorMessage = value;
                RaisePropertyChanged();
            }
        }

        public CodeEnterPageModel(ICoreServices coreServices,
            INotificationScheduler notificatonScheduler) : base(coreServices, notificatonScheduler)
        {
            _scheduler = notificatonScheduler;

            SubmitCodeCommand = new Command(async () => await SubmitCode());
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        private async Task SubmitCode()
        {
            // This is assigned on every submit, so a successful validation also hides an error
            // left over from an earlier attempt.
            ShowErrorMessage = !ValidateEnteredCode();

            if (ShowErrorMessage)
            {
                return;
            }

            // The code-entry popup is popped before the next one is pushed, so the two are not
            // stacked. The pushed page gets _code, which now holds the lowercased, trimmed text.
            await App.LoginNavigationContainer.Navigation.PopPopupAsync();
            await App.LoginNavigationContainer.Navigation.PushPopupAsync(new Pages.CodeInitializationPage(_coreServices, _scheduler, _code), false);

            return;
        }

        private bool ValidateEnteredCode()
        {
            // The pattern also accepts an empty string, but the length check below already rejects
            // anything that is not exactly six characters.
            string pattern = @"^[a-zA-Z0-9]*$";
            Regex rgx = new Regex(pattern);

            // Only null is caught here; an empty string falls through and gets the length message
            // instead.
            if (Code == null)
            {
                ErrorText = "Please enter your code above.";

                return false;
            }

            // Lowercasing comes before trimming and the length check. For example, "  AB12CD "
            // becomes "ab12cd", which is six characters and passes, while "AB 12C" keeps its inner
            // space, passes the length check and then fails the regex.
            _code = Code.ToLower();
            _code = _code.Trim();

            if (_code.Length != 6)
            {
                ErrorText = "Code needs to be 6 characters long";

                return false;
            }

            if (!rgx.IsMatch(_code))
            {
                ErrorText = "Code cannot contain any special characters or spaces.";

                return false;
            }

            return true;
        }
    }
}
