/*
 * Base for version prompt pages. It adds an update command, which asks the device service to open
 * the app store, and a bindable IsEnabled flag that starts false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public abstract class VersionPromptBasePageModel : SessionPromptBasePageModel
    {
        #region FIELDS
        private ICommand updateCommand;
        /// <summary>
        /// Supplied through the derived page's constructor and used only by OnUpdateCommad.
        /// </summary>
        private readonly IDeviceService _deviceService;
        private bool isEnabled;
        #endregion FIELDS

        #region PROPERTIES
        public ICommand UpdateCommand
        {
            get => updateCommand;
            private set
            {
                if (Equals(updateCommand, value))
                    return;

                updateCommand = value;
                RaisePropertyChanged(nameof(UpdateCommand));
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }
        #endregion PROPERTIES

        #region LIFECYCLE
        public VersionPromptBasePageModel(IDeviceService deviceService)
        {
            _deviceService = deviceService;
            
            // The field already defaults to false, so this assignment returns early in the setter
            // and raises no notification.
            IsEnabled = false;
            
            // The async lambda awaits the store-opening task, so the command completes only after
            // OpenAppStore finishes.
            UpdateCommand = new Command(async () => { await OnUpdateCommad(); });
        }

        Task OnUpdateCommad()
        {
            // Returns the device service's task directly, without awaiting it here.
            return _deviceService.OpenAppStore();
        }
        #endregion LIFECYCLE
    }
}
