/*
 * Runs the second sign-in step. It validates the code with a remote service under a freshly
 * generated device password, then signs the device in with the returned username and that same
 * password. Along the way it updates CurrentTask, TextColor and the error properties for the view.
 * InitializeMotion is the entry point, and nothing in the constructor starts it.
 * _validationSuccessful records which step failed, and RetryInitLogicCommand relies on it: after a
 * failed validation it sends the user back to CodeEnterPage, and after a failed sign-in it retries
 * only authentication with the same _codeUser. On success it saves a timestamp setting and closes
 * the popup.
 */
using Plugin.DeviceInfo;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Security;
using IxvaNix.Bypass.Mobile.UI.Pages;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class CodeInitializationPageModel : BasePageModel
    {
        #region Fields

        private readonly IAuthenticationService _authService;
        private readonly IAppSettingsService _appSettingsService;
        private readonly ICodeValidationService _codeValidationService;
        private readonly INotificationScheduler _scheduler;
        private Color _textColor;
        private string _currentTask;
        private string _errorMsg;
        private bool _isTaskRunning;
        private bool _showErrorMsg;
        private bool _showRetryButton;
        private string _code;
        /// <summary>
        /// Read by RetryInitLogic to decide whether to restart from code entry or to repeat only
        /// the sign-in.
        /// </summary>
        private bool _validationSuccessful;
        /// <summary>
        /// Set only after a successful validation. It holds the generated password that both the
        /// first sign-in attempt and any retry must reuse.
        /// </summary>
        private User _codeUser;

        #endregion

        #region Props

        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value)
                {
                    return;
                }
                _textColor = value;
                RaisePropertyChanged();
            }
        }
        public string CurrentTask
        { 
            get => _currentTask;
            set
            {
                if (string.Equals(_currentTask, value, StringComparison.Ordinal)) return;
                _currentTask = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMsg
        {
            get => _errorMsg;
            set
            {
                if (string.Equals(_errorMsg, value, StringComparison.Ordinal)) return;
                _errorMsg = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTaskRunning
        {
            get => _isTaskRunning;
            set { 
                if (_isTaskRunning == value) return;
                _isTaskRunning = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowErrorMsg
        {
            get => _showErrorMsg;
            set
            {
                if (_showErrorMsg == value)
                {
                    return;
                }
                _showErrorMsg = value;
                RaisePropertyChanged();
            }
        }
        public bool ShowRetryButton
        {
            get => _showRetryButton;
            set
            {
                if (_showRetryButton == value)
                { 
                    return; 
                }
                _showRetryButton = value;
                RaisePropertyChanged();
            }
        }

        public ICommand RetryInitLogicCommand { get; }

        #endregion

        #region Constant Fields

        /// <summary>
        /// Hex strings without a leading '#', passed to Color.FromHex for normal and error text.
        /// </summary>
        private readonly string WHITE = "FFFFFF";
        private readonly string RED = "E33333";

        #endregion

        #region Constructors

        public CodeInitializationPageModel(ICoreServices coreService, INotificationScheduler scheduler, string code) : base(coreService, scheduler)
        {
            _scheduler = scheduler;
            // These services are resolved from the FreshIOC container at construction time, so
            // they must be registered before this page model is created.
            _authService = FreshMvvm.FreshIOC.Container.Resolve<IAuthenticationService>();
            _appSettingsService = FreshMvvm.FreshIOC.Container.Resolve<IAppSettingsService>();
            _codeValidationService = FreshMvvm.FreshIOC.Container.Resolve<ICodeValidationService>();
            _code = code;

            RetryInitLogicCommand = new Command(async () => 
            {
                await RetryInitLogic();
            });
        }

        #endregion

        /// <summary>
        /// Initalizes the motion view, and attempts to validate user, and authenticate device with the user.
        /// </summary>
        public async Task InitializeMotion()
        {
            // Clears any error state from a previous run so that repeated calls start from a clean
            // view.
            ShowErrorMsg = false;
            ShowRetryButton = false;
            TextColor = Color.FromHex(WHITE);

            // The result is stored rather than only branched on, because the retry command later
            // uses it to choose its path.
            _validationSuccessful = await ValidateCode();

            if (_validationSuccessful)
            {
                await AuthenticateDevice();
            }
        }

        private async Task<bool> ValidateCode()
        {
            IsTaskRunning = true;
            CurrentTask = "Validating code.";

            // Connectivity is checked before calling the service. Passing null is how
            // ProcessValidationError recognizes the no-network case.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                ProcessValidationError(null);

                return false;
            }

            // Every validation attempt generates a new password of the form "DEVICE_" followed by
            // a GUID. This is the only place it is created, so it must travel in _codeUser to the
            // sign-in call.
            var password = $"DEVICE_{Guid.NewGuid()}";
            var resp = await _codeValidationService.ValidateCode(_code, password);

            if (!resp.IsValidated)
            {
                ProcessValidationError(resp);

                return false;
            }

            _codeUser = new User
            {
                Password = password,
                Username = resp.Username,
                IsValid = true
            };

            return true;
        }

        private async Task AuthenticateDevice()
        {
            CurrentTask = "Authenticating device.";
            // Only reached after validation has succeeded, so _codeUser has already been set.
            var authResult = await _authService.SignInDevice(_codeUser.Username, _codeUser.Password);

            if (authResult.IsAuthenticated)
            {
                CurrentTask = "Configuring device.";
                // Stores the current UTC time, in the default string format, under the
                // "RefreshTokenRevoked" key.
                await _appSettingsService.SaveGlobalSetting("RefreshTokenRevoked", DateTime.UtcNow.ToString());

                CurrentTask = "Enjoy IxvaNix!";
                await App.LoginNavigationContainer.Navigation.PopPopupAsync();
            }
            else
            {
                ProcessAuthenticationError();
            }
        }

        private async Task RetryInitLogic()
        {
            // Validation failed, so the code itself is in question; the user is returned to the
            // entry popup to type it again.
            if (!_validationSuccessful)
            {
                await App.LoginNavigationContainer.Navigation.PopPopupAsync();
                await App.LoginNavigationContainer.Navigation.PushPopupAsync(new Pages.CodeEnterPage(_coreServices, _scheduler), false);
            }
            else
            {
                // Validation already succeeded, so only sign-in is repeated with the stored
                // username and password.
                await AuthenticateDevice();
            }
        }

        /// <summary>
        /// Always shows the error area and the retry button. If resp is not null and none of
        /// IsNotMatch, IsAuthenticated or IsExpired is set, ErrorMsg keeps its previous value and
        /// TextColor stays white.
        /// </summary>
        private void ProcessValidationError(CodeValidationResponse resp)
        {
            IsTaskRunning = false;
            ShowRetryButton = true;
            ShowErrorMsg = true;

            if (resp is null)
            {
                ErrorMsg = $"No Internet Connection.\n Please connect your device to a network and try again.";
                TextColor = Color.FromHex(RED);
            }
            else if (resp.IsNotMatch || resp.IsAuthenticated)
            {
                ErrorMsg = $"The code you entered is invalid.\nPlease renter the code.";
                TextColor = Color.FromHex(RED);
            }
            else if(resp.IsExpired)
            {
                ErrorMsg = $"The code you entered has expired.\nPlease contact your carrier admin and have then reissue you\na new code.";
                TextColor = Color.FromHex(RED);
            }
        }

        /// <summary>
        /// Leaves _validationSuccessful set to true, so the retry button repeats only
        /// AuthenticateDevice.
        /// </summary>
        private void ProcessAuthenticationError()
        {
            IsTaskRunning = false;
            ShowRetryButton = true;
            ShowErrorMsg = true;

            ErrorMsg = $"There was an error authenticating your device.\nPlease retry authentication. If problem persists contact customer\nservice.";
            TextColor = Color.FromHex(RED);
        }
    }
}
