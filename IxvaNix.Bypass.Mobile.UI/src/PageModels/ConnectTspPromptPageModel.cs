/*
 * Backs a popup that asks the user to turn on a telematics provider's integration and offers two
 * ways out. ProceedWithByodCommand saves the UseByod setting as "True", broadcasts "USE_BYOD_MODE"
 * through MessagingCenter with this instance as sender, and closes the popup. ContinueCommand
 * closes the popup and, for Ignition only, tries to open that provider's app through its URI
 * scheme. The texts are built once in the constructor from the provider enum and raise no change
 * notifications, because the class does not implement property notification.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using FreshMvvm;

using Rg.Plugins.Popup.Services;

using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class ConnectTspPromptPageModel
    {
        private readonly IAppSettingsService _appSettingsService;
        private TelematicsProvider _provider;

        public ICommand ProceedWithByodCommand { get; private set; }
        public ICommand ContinueCommand { get; private set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string TitleText { get; set; }

        #region Constructors

        /// <summary>
        /// The provider is stored before InitializeTextProperties runs, because every text depends
        /// on it.
        /// </summary>
        public ConnectTspPromptPageModel(TelematicsProvider provider)
        {
            _provider = provider;
            ProceedWithByodCommand = new Command(async () => await ProceedWithByod());
            ContinueCommand = new Command(async () => await ContinueClicked());

            _appSettingsService = FreshIOC.Container.Resolve<IAppSettingsService>();


            InitializeTextProperties();
        }

        #endregion

        #region Methods

        /// <summary>
        /// This initializes our page text based on the telematics provider that the popup
        /// page is displayed for.
        /// </summary>
        private void InitializeTextProperties()
        {
            // Interpolating the enum gives its member name, so Ignition produces "Please Connect
            // Ignition".
            TitleText = $"Please Connect {_provider}";

            Text1 = $"Please activate the {_provider} integration by navigating back to the " +
                $"{_provider} application ";


            Text2 = $"Continue Without {_provider}";
        }

        /// <summary>
        /// This sets the BYOD flag to true, and proceeds to close the popup
        /// </summary>
        private async Task ProceedWithByod()
        {
            // true.ToString() stores the string "True".
            await _appSettingsService.SaveGlobalSetting(AppConstants.Settings.UseByod, true.ToString());
            // Subscribers must subscribe with ConnectTspPromptPageModel as the sender type to
            // receive this message.
            MessagingCenter.Send(this, "USE_BYOD_MODE");
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// This dismissed the popup, and navigates the user to the TSP app.
        /// </summary>
        private async Task ContinueClicked()
        {
            // The popup is closed first for every provider. For providers without a case below,
            // closing it is the only effect.
            await PopupNavigation.Instance.PopAsync(true);

            string uri = string.Empty;

            switch (_provider)
            {
                case TelematicsProvider.Ignition:
                    uri = "ignition://";
                    // The bool returned by TryOpenAsync is ignored, so nothing further happens if
                    // no installed app handles the scheme.
                    await Launcher.TryOpenAsync(uri);
                    break;
            }
        }

        #endregion
    }
}
