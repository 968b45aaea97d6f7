/*
 * Shows the last weigh-station decision saved for the signed-in user. Each time the view appears,
 * ViewIsAppearing reads six per-user settings keyed by the current username and copies them into
 * bindable properties. Each property setter raises a change notification only when the value
 * actually differs. Init sets the busy flag, and ViewIsAppearing clears it after loading and a
 * short pause, then runs the base appearing logic.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class LastDecisionPageModel : OrientationAwareBasePageModel
    {
        IAppSettingsService _settingsService;

        public WeighStationStatus CurrentWeighStationStatus
        {
            get { return _currentWeighStationStatus; }
            set
            {
                // Assigning the current value returns early, so bindings are not refreshed for no
                // change.
                if (_currentWeighStationStatus == value)
                    return;

                _currentWeighStationStatus = value;
                RaisePropertyChanged(nameof(CurrentWeighStationStatus));
            }
        }
        WeighStationStatus _currentWeighStationStatus;

        public string CurrentDescription
        {
            get { return _currentDescription; }
            set
            {
                // Ordinal comparison is exact character by character, so text that differs only in
                // case still counts as a change and notifies.
                if (string.Equals(_currentDescription, value, StringComparison.Ordinal))
                    return;

                _currentDescription = value;
                RaisePropertyChanged(nameof(CurrentDescription));
            }
        }
        string _currentDescription;

        public string CurrentInstruction
        {
            get { return _currentInstruction; }
            set
            {
                if (string.Equals(_currentInstruction, value, StringComparison.Ordinal))
                    return;

                _currentInstruction = value;
                RaisePropertyChanged(nameof(CurrentInstruction));
            }
        }
        string _currentInstruction;

        public string CurrentReason
        {
            get { return _currentReason; }
            set
            {
                if (string.Equals(_currentReason, value, StringComparison.Ordinal))
                    return;

                _currentReason = value;
                RaisePropertyChanged(nameof(CurrentReason));
            }
        }
        string _currentReason;

        public string SiteName
        {
            get { return _siteName; }
            set
            {
                if (string.Equals(_siteName, value, StringComparison.Ordinal))
                    return;

                _siteName = value;
                RaisePropertyChanged(nameof(SiteName));
            }
        }
        string _siteName;

        public string LastDecisionDate
        {
            get { return _lastDecisionDate; }
            set
            {
                if (string.Equals(_lastDecisionDate, value, StringComparison.Ordinal))
                    return;

                _lastDecisionDate = value;
                RaisePropertyChanged(nameof(LastDecisionDate));
            }
        }
        string _lastDecisionDate;

        public LastDecisionPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler) : base(coreServices, notificatonScheduler)
        {
            // The settings service comes from the shared core services bundle rather than from its
            // own constructor parameter.
            _settingsService = coreServices.AppSettingsService;
        }

        public override void Init(object initData)
        {
            // The busy flag is set before base initialisation and stays set until ViewIsAppearing
            // finishes loading.
            SetBusyFlag(true);
            base.Init(initData);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            var user = await _coreServices.AuthenticationService.GetCurrentUser();
            // When no user is signed in, user is null and every lookup receives a null username.
            var lastDecisionDate = await _settingsService.GetUserSetting("LastDecisionDate", user?.Username);
            var lastWeighStationStatus = await _settingsService.GetUserSetting("LastWeighStationStatus", user?.Username);
            var lastDecisionDescription = await _settingsService.GetUserSetting("LastDecisionDescription", user?.Username);
            var lastDecisionInstruction = await _settingsService.GetUserSetting("LastDecisionInstruction", user?.Username);
            var lastDecisionReason = await _settingsService.GetUserSetting("LastDecisionReason", user?.Username);
            var lastSiteName = await _settingsService.GetUserSetting("LastSiteName", user?.Username);
            
            // The reason is not required here. If any other setting is missing, no property is
            // touched and the page keeps its earlier values.
            if(lastDecisionDate != null && lastWeighStationStatus != null && lastDecisionDescription != null && lastDecisionInstruction != null && lastSiteName != null)
            {
                // DateTime.Parse reads the stored text with the current culture and throws on
                // unreadable text. The result is rewritten as two-digit month, two-digit day and
                // four-digit year, with "/" replaced by the culture's date separator.
                LastDecisionDate = DateTime.Parse(lastDecisionDate.Value).ToString("MM/dd/yyyy");
                // The status is stored as integer text. int.Parse throws on non-numeric text, and
                // the cast accepts any integer, even one with no named status.
                CurrentWeighStationStatus = (WeighStationStatus)int.Parse(lastWeighStationStatus.Value);
                CurrentDescription = lastDecisionDescription.Value;
                CurrentInstruction = lastDecisionInstruction.Value;
                // A missing reason gives null instead of failing.
                CurrentReason = lastDecisionReason?.Value;
                SiteName = lastSiteName.Value;
            }

            // Waits 100 ms after the properties are set before clearing the busy flag.
            await Task.Delay(100);
            SetBusyFlag(false);
            base.ViewIsAppearing(sender, e);
        }
    }
}
