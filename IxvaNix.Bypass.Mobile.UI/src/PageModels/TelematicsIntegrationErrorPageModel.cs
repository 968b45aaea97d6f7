/*
 * Drives a telematics integration error screen. Init takes the error type passed as navigation
 * data and turns it into exactly one true error flag, which the bound view can use to pick its
 * message. A missing, unreadable or unlisted type falls back to the default error flag. The
 * return-to-login command hands navigation to the router given to the constructor. Every property
 * setter skips the change notification when the new value equals the stored one.
 */
using System;
using System.Collections.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Routing;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class TelematicsIntegrationErrorPageModel : BasePageModel
    {
        /// <summary>
        /// Set once in the constructor; ReturnToLoginPage needs it for navigation.
        /// </summary>
        private ITelematicsIntegrationRouter _telematicsIntegrationRouter;

        private Command _returnToLoginPageCommand;
        public Command ReturnToLoginPageCommand
        {
            get
            {
                return _returnToLoginPageCommand;
            }
            set
            {
                // Assigning the same command again is ignored, so bindings are not told of a
                // change that did not happen.
                if(EqualityComparer<Command>.Default.Equals(_returnToLoginPageCommand, value))
                {
                    return;
                }

                _returnToLoginPageCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This flag and the others below each match one error message in the view. Their setters
        /// use the same equality guard as the command, so resetting a flag that is already false
        /// raises nothing.
        /// </summary>
        private bool _isInvalidVinError;
        public bool IsInvalidVinError
        {
            get
            {
                return _isInvalidVinError;
            }
            set
            {
                if(_isInvalidVinError == value)
                {
                    return;
                }

                _isInvalidVinError = value;
                RaisePropertyChanged();
            }
        }

        private bool _isDeviceUnregistered;
        public bool IsDeviceUnregistered
        {
            get
            {
                return _isDeviceUnregistered;
            }
            set
            {
                if(_isDeviceUnregistered == value)
                {
                    return;
                }

                _isDeviceUnregistered = value;
                RaisePropertyChanged();
            }
        }

        private bool _isDefaultError;
        public bool IsDefaultError
        {
            get
            {
                return _isDefaultError;
            }
            set
            {
                if(_isDefaultError == value)
                {
                    return;
                }

                _isDefaultError = value;
                RaisePropertyChanged();
            }
        }

        private bool _isNoVinFoundError;
        public bool IsNoVinFoundError
        {
            get
            {
                return _isNoVinFoundError;
            }
            set
            {
                if(_isNoVinFoundError == value)
                {
                    return;
                }

                _isNoVinFoundError = value;
                RaisePropertyChanged();
            }
        }

        private bool _isVinNotRegistered;
        public bool IsVinNotRegistered
        {
            get
            {
                return _isVinNotRegistered;
            }
            set
            {
                if(_isVinNotRegistered == value)
                {
                    return;
                }

                _isVinNotRegistered = value;
                RaisePropertyChanged();
            }
        }

        private bool _isAuthenticationError;
        public bool IsAuthenticationError
        {
            get
            {
                return _isAuthenticationError;
            }
            set
            {
                if(_isAuthenticationError == value)
                {
                    return;
                }

                _isAuthenticationError = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Init sets this to true for every outcome, including a missing or unreadable error type,
        /// so the button is always shown once Init has run.
        /// </summary>
        private bool _showReturnToLoginButton;
        public bool ShowReturnToLoginButton
        {
            get
            {
                return _showReturnToLoginButton;
            }
            set
            {
                if(_showReturnToLoginButton == value)
                {
                    return;
                }

                _showReturnToLoginButton = value;
                RaisePropertyChanged();
            }
        }

        private bool _isAuthFailed;
        public bool IsAuthFailed
        {
            get
            {
                return _isAuthFailed;
            }
            set
            {
                if(_isAuthFailed == value)
                {
                    return;
                }

                _isAuthFailed = value;
                RaisePropertyChanged();
            }
        }

        private bool _isConnectionNotDetected;
        public bool IsConnectionNotDetected
        {
            get
            {
                return _isConnectionNotDetected;
            }
            set
            {
                if(_isConnectionNotDetected == value)
                {
                    return;
                }

                _isConnectionNotDetected = value;
                RaisePropertyChanged();
            }
        }

        private bool _isVehicleMismatch;
        public bool IsVehicleMismatch
        {
            get
            {
                return _isVehicleMismatch;
            }
            set
            {
                if(_isVehicleMismatch == value)
                {
                    return;
                }

                _isVehicleMismatch = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The router parameter is stored before the command is built, so the command always has a
        /// router to call.
        /// </summary>
        public TelematicsIntegrationErrorPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler, ITelematicsIntegrationRouter telematicsIntegrationRouter) : base(coreServices, notificatonScheduler)
        {
            _telematicsIntegrationRouter = telematicsIntegrationRouter;
            // The lambda calls the public method, so the bound command and a direct caller share
            // one navigation path.
            ReturnToLoginPageCommand = new Command(() => { ReturnToLoginPage(); });
        }

        public override void Init(object initData)
        {
            // The chained assignment clears every flag before one is set below. If Init runs
            // again, an error flag from an earlier call can't stay true next to the new one.
            // ShowReturnToLoginButton is cleared here too, but the next step sets it straight back
            // to true.
            IsInvalidVinError = IsDefaultError = IsDeviceUnregistered = IsNoVinFoundError = IsVinNotRegistered = IsAuthenticationError = ShowReturnToLoginButton = IsAuthFailed = IsConnectionNotDetected = IsVehicleMismatch = false;
            // The nullable 'as' gives null instead of throwing when initData is null or not a
            // boxed TelematicsIntegrationErrorType, for example a string. That case takes the else
            // branch and shows the default error.
            var tag = initData as TelematicsIntegrationErrorType?;
            ShowReturnToLoginButton = true;
            // Each case sets a single flag, so after the switch exactly one error flag is true.
            if(tag.HasValue)
            {
                switch(tag.Value)
                {
                    case TelematicsIntegrationErrorType.Default:
                        IsDefaultError = true;
                        break;
                    case TelematicsIntegrationErrorType.DeviceUnregistered:
                        IsDeviceUnregistered = true;
                        break;
                    case TelematicsIntegrationErrorType.NoVinFound:
                        IsNoVinFoundError = true;
                        break;
                    case TelematicsIntegrationErrorType.InvalidVin:
                        IsInvalidVinError = true;
                        break;
                    case TelematicsIntegrationErrorType.VinNotRegistered:
                        IsVinNotRegistered = true;
                        break;
                    case TelematicsIntegrationErrorType.AuthenticationError:
                        IsAuthenticationError = true;
                        break;
                    case TelematicsIntegrationErrorType.AuthFailed:
                        IsAuthFailed = true;
                        break;
                    case TelematicsIntegrationErrorType.ConnectionNotDetected:
                        IsConnectionNotDetected = true;
                        break;
                    case TelematicsIntegrationErrorType.VehicleMismatch:
                        IsVehicleMismatch = true;
                        break;
                    // This catches enum values that have no case above, such as an integer cast to
                    // the enum that matches no named member. Like the null case, it shows the
                    // default error and never leaves all flags false.
                    default:
                        IsDefaultError = true;
                        break;
                }
            }
            else
            {
                // No usable error type was passed, so the generic message is shown instead of a
                // blank screen.
                IsDefaultError = true;
            }

            // The base class gets initData unchanged, and only after every flag has its final
            // value.
            base.Init(initData);
        }

        /// <summary>
        /// Navigation to the login page is left entirely to the injected router; this model does
        /// not close itself or change its own flags.
        /// </summary>
        public void ReturnToLoginPage()
        {
            _telematicsIntegrationRouter.NavigateToLoginPage();
        }
    }
}
