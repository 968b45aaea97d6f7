/*
 * Test variant of the alert page that fakes dynamic metadata on an incoming Alert before showing
 * it. Init chooses sample values by the alert's category, turns the alert into a safety alert
 * model through the driving-mode state service, and passes that model to the base Init. The base
 * class's display and auto-dismiss logic therefore applies unchanged. Its empty ViewIsAppearing
 * override adds no appearing behaviour of its own.
 */
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Implementation.Services;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
	public class AlertTestPageModel : AlertPageModel
    {
        private readonly IDrivingModeStateService _drivingModeStateService;
        private string[] dynamicDataTypes;

        public AlertTestPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler, IDrivingModeRouter uiRouter,
            IDrivingModeStateService drivingModeStateService) :base (coreServices,notificatonScheduler, uiRouter)
        {
            _drivingModeStateService = drivingModeStateService;
            // Categories in this list get generic sample text and a 15 second display time in
            // Init.
            dynamicDataTypes = new[]
            {
                "ExtremeColdHazard",
                "ExtremeHeatHazard",
                "FloodHazard",
                "ReducedVisibilityHazard",
                "StormHazard",
                "WindHazard",
                "WinterHazard"
            };
        }
        /// <summary>
        /// Declared async void, so base.Init runs only after GetSafetyAlertModel completes, and
        /// callers cannot await it.
        /// </summary>
        public override async void Init(object initData)
        {

            var alert = initData as Alert;

            // Hard coded in below data for just PreTrip testing purposes.  This is cleared out
            // When calling the server to get the actual alerts.
            if (alert.AlertTypeCategory == "Congestion")
            {
                // Replaces whatever metadata the alert carried with fixed sample speed, road name
                // and delay values.
                alert.DynamicMetadata = new Dictionary<string, string>();
                alert.DynamicMetadata[AppConstants.Settings.AlertMetaDataCurrentSpeed] = "15";
                alert.DynamicMetadata[AppConstants.Settings.AlertMetaDataRoadName] = "Jefferson St";
                alert.DynamicMetadata[AppConstants.Settings.AlertMetaDataDelay] = "90";
            }
            else if (dynamicDataTypes.Contains(alert.AlertTypeCategory))
            {
                alert.DynamicMetadata = new Dictionary<string, string>();
                alert.DynamicMetadata["DisplayText1"] = "Dynamic Text 1";
                alert.DynamicMetadata["DisplayText2"] = "Dynamic Text 2";
                alert.DynamicMetadata["DisplayText3"] = "Dynamic Text 3";
                alert.DynamicMetadata["DisplayTimeInSeconds"] = "15";
                alert.DynamicMetadata["AlertEventExpiryDateTime"] = DateTime.UtcNow.ToString();
            }
            else if (alert.AlertTypeCategory == "Parking")
            {
                // The initializer reads DisplayText1 and ImageId from the incoming metadata before
                // the new dictionary replaces it; for an ImageId of "42" the second line reads
                // "Image Id 42".
                alert.DynamicMetadata = new Dictionary<string, string>
                {
                    { "DisplayText1", "Image Name " + alert.DynamicMetadata["DisplayText1"] },
                    { "DisplayText2", "Image Id " + alert.DynamicMetadata["ImageId"] },
                    { "DisplayText3", "Dynamic Text 3" },
                    { "DisplayTimeInSeconds", "15" },
                    { "AlertEventExpiryDateTime", null },
                    { "ImageId", alert.DynamicMetadata["ImageId"] }
                };
            }

            // The service is cast to the concrete DrivingModeStateService to call
            // GetSafetyAlertModel.
            var safetyAlertModel = await ((DrivingModeStateService)_drivingModeStateService).GetSafetyAlertModel(alert);
            base.Init(safetyAlertModel);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
        }

    }
}
