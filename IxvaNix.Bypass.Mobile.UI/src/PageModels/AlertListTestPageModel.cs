/*
 * Test screen model that lists alert categories from the offline sync store and, when one is
 * chosen, opens that alert's page and then raises a local notification carrying the alert image.
 * ViewIsAppearing fills AlertTypes, keeps the raw sync records in _alertTypeSyncs and builds
 * AlertImages. ShowAlert later reads those same records and images, so it depends on a load having
 * completed. IsBusy stays set for the whole of each ShowAlert run.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class AlertListTestPageModel : BasePageModel
    {
        private readonly IOfflineSyncManager<AlertTypeSync> _syncManager;
        private ObservableCollection<string> _alertTypes;
        private List<AlertTypeSync> _alertTypeSyncs;
        private ILocalNotificationManager _localNotificationManager;
        private readonly IAlertService _alertService;
        private readonly IAlertRepository _alertRepository;
        /// <summary>
        /// Position in AlertImages used by the last Parking alert; it is advanced before each use,
        /// so the first Parking alert takes index 1.
        /// </summary>
        private int dynamicImageIndex = 0;
        private AlertImage[] _alertImages;
        private ICommand _showAlertCommand;

        public ObservableCollection<string> AlertTypes
        {
            get => _alertTypes;
            set
            {
                if (Equals(AlertTypes, value))
                {
                    return;
                }

                _alertTypes = value;
                RaisePropertyChanged(nameof(AlertTypes));
            }
        }

        public AlertImage[] AlertImages
        {
            get => _alertImages;
            set
            {
                if (Equals(AlertImages, value))
                {
                    return;
                }

                _alertImages = value;
                RaisePropertyChanged(nameof(AlertImages));
            }
        }

        public AlertListTestPageModel(
            ICoreServices coreServices,
            INotificationScheduler notificatonScheduler,
            IOfflineSyncManager<AlertTypeSync> syncManager,
            ILocalNotificationManager localNotificationManager,
            IAlertService alertService,
            IAlertRepository alertRepository)
            : base(coreServices, notificatonScheduler)
        {
            _syncManager = syncManager;

            // The tapped category string arrives as the command parameter; CanExecute reports
            // false while IsBusy is set.
            ShowAlertCommand = new Command(
                async x =>
                {
                    await ShowAlert((string)x);
                },
                x => !IsBusy);

            AlertTypes = new ObservableCollection<string>();

            _localNotificationManager = localNotificationManager;
            _alertService = alertService;
            _alertRepository = alertRepository;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Cleared first so that each appearance of the view rebuilds the list instead of
            // appending duplicates.
            AlertTypes.Clear();

            try
            {
                // ConfigureAwait(true) resumes on the UI context, which the following changes to
                // the bound AlertTypes collection rely on; the records are kept for ShowAlert's
                // lookups.
                _alertTypeSyncs = (await _syncManager
                .GetAsync(false).ConfigureAwait(true))
                .ToList();

                foreach (var alertType in _alertTypeSyncs.Select(x => x.Category))
                {
                    AlertTypes.Add(alertType);
                }

                var fakeAlertImages = new AlertImage[] {
                    new AlertImage()
                    {
                        Id = "NOT FOUND",
                        Name = "NOT FOUND"
                    }
                };

                var dynamicImages = await _alertRepository.GetDynamicImages();
                
                // Creating an array with the first spot set to 'NOT FOUND'
                // allows us to test the option for an image that cannot be
                // found by the notification manager.
                AlertImages = fakeAlertImages.Union(dynamicImages).ToArray();
            }
            catch (Exception ex)
            {
                // Any failure is only logged, which leaves AlertTypes empty or partly filled and
                // AlertImages as it was before this load.
                Log.Error(ex, "Error getting alert types");
            }
        }

        private async Task ShowAlert(string alertType)
        {
            IsBusy = true;

            // Matches on Category, the same value listed in AlertTypes, so the parameter is
            // expected to be one of the loaded categories.
            var alertSync = _alertTypeSyncs.First(x => x.Category == alertType);

            var alert = new Alert()
            {
                AlertTypeCategory = alertType
            };

            try
            {
                var title = $"Approaching {alertType}";
                var message = "";

                // Only the Parking category gets dynamic metadata; every other category carries
                // just its category name.
                if (alertType == "Parking")
                {
                    alert.DynamicMetadata ??= new Dictionary<string, string>();

                    // Cycles through AlertImages with wraparound: with three entries (NOT FOUND
                    // plus two images) and the index at 0, successive Parking alerts use indices
                    // 1, 2, 0, 1, so the NOT FOUND entry comes up every third time.
                    dynamicImageIndex = (dynamicImageIndex + 1) % AlertImages.Length;
                    alert.DynamicMetadata["DisplayText1"] = AlertImages[dynamicImageIndex].Name;
                    alert.DynamicMetadata["ImageId"] = AlertImages[dynamicImageIndex].Id;
                }

                // Opens the alert's own page with the Alert as its init data before the
                // notification is produced.
                await CoreMethods.PushPageModel<AlertTestPageModel>(alert).ConfigureAwait(true);

                // Waits two seconds after the page push before building the image and raising the
                // notification.
                await Task.Delay(2000).ConfigureAwait(true);

                // The image string is derived from both the new Alert, including any Parking
                // metadata, and the matching sync record.
                var svgBase64 = await _alertService
                    .GetAlertImageBase64String(alert, alertSync)
                    .ConfigureAwait(true);

                await _localNotificationManager
                    .CreateAlertNotification(title, message, svgBase64)
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error showing alert");
            }
            finally
            {
                // Cleared in finally so the command becomes available again even when navigation,
                // image generation or the notification fails.
                IsBusy = false;
            }
        }

        public ICommand ShowAlertCommand
        {
            get => _showAlertCommand;
            set
            {
                if (Equals(_showAlertCommand, value))
                {
                    return;
                }

                _showAlertCommand = value;
                RaisePropertyChanged(nameof(ShowAlertCommand));
            }
        }
    }
}
