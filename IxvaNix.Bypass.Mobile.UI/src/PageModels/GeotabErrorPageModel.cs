/*
 * Page model for the Geotab error screen. Init turns the error kind passed as navigation data into
 * exactly one of four visibility flags, and a command opens the Geotab Drive app through its URI
 * scheme. The title constant is also how the router recognises this page as the navigation root,
 * so changing it changes that check. Each property setter skips the change notification when the
 * value is unchanged.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class GeotabErrorPageModel : BasePageModel
    {
        /// <summary>
        /// Compared against the root page title in GeotabRouter.NavigateForAppLink, so it must stay
        /// equal to the Title set in the constructor.
        /// </summary>
        public const string TITLE = "Geotab Error";

        private bool _isInvalidVinError;
        private bool _isInvalidSessionIdError;
        private bool _isUnregisteredVehicleError;
        private bool _isDefaultError;
        private ICommand _launchGeotabCommand;

        public bool IsInvalidVinError
        {
            get => _isInvalidVinError;
            set
            {
                if (_isInvalidVinError == value)
                {
                    return;
                }

                _isInvalidVinError = value;
                RaisePropertyChanged(nameof(IsInvalidVinError));
            }
        }

        public bool IsInvalidSessionIdError
        {
            get => _isInvalidSessionIdError;
            set
            {
                if (_isInvalidSessionIdError == value)
                {
                    return;
                }

                _isInvalidSessionIdError = value;
                RaisePropertyChanged(nameof(IsInvalidSessionIdError));
            }
        }

        public bool IsUnregisteredVehicleError
        {
            get => _isUnregisteredVehicleError;
            set
            {
                if (_isUnregisteredVehicleError == value)
                {
                    return;
                }

                _isUnregisteredVehicleError = value;
                RaisePropertyChanged(nameof(IsUnregisteredVehicleError));
            }
        }

        public bool IsDefaultError
        {
            get => _isDefaultError;
            set
            {
                if (_isDefaultError == value)
                {
                    return;
                }

                _isDefaultError = value;
                RaisePropertyChanged(nameof(IsDefaultError));
            }
        }

        public ICommand LaunchGeotabCommand
        {
            get => _launchGeotabCommand;
            set
            {
                if (Equals(_launchGeotabCommand, value))
                {
                    return;
                }

                _launchGeotabCommand = value;
                RaisePropertyChanged(nameof(LaunchGeotabCommand));
            }
        }

        public GeotabErrorPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler) : base(coreServices, notificatonScheduler)
        {
            Title = TITLE;

            // The command can execute only while the page model is not busy, and the async lambda
            // awaits the launch.
            LaunchGeotabCommand = new Command(async () => await LaunchGeotab(), () => !IsBusy);
        }

        public override void Init(object initData)
        {
            // All four flags are cleared first, so reusing the model for a new error never leaves
            // an earlier flag set alongside the new one.
            IsInvalidVinError = IsInvalidSessionIdError = IsUnregisteredVehicleError = IsDefaultError = false;

            if (initData is GeotabErrorType geotabErrorType)
            {
                switch (geotabErrorType)
                {
                    case GeotabErrorType.InvalidVin:
                        IsInvalidVinError = true;
                        break;
                    case GeotabErrorType.InvalidSessionId:
                        IsInvalidSessionIdError = true;
                        break;
                    case GeotabErrorType.UnregisteredVehicle:
                        IsUnregisteredVehicleError = true;
                        break;
                    // Any enum value without its own case falls back to the generic error.
                    default:
                        IsDefaultError = true;
                        break;
                }
            }
            else
            {
                // Null or non-enum navigation data also shows the generic error.
                IsDefaultError = true;
            }

            base.Init(initData);
        }

        /// <summary>
        /// Returns a Task so the command lambda can await it; nothing is reported back to the page
        /// whether the launch succeeds or not.
        /// </summary>
        private async System.Threading.Tasks.Task LaunchGeotab()
        {
            try
            {
                await Launcher.OpenAsync(new System.Uri("geotabdrive://"));
            }
            catch (System.Exception)
            {
                // The app is not installed or cannot handle the URI; the page stays as it is.
            }
        }      
    }
}
