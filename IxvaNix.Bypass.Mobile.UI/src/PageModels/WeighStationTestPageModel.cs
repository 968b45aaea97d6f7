/*
 * Drives a weigh-station status screen, turning a WeighStationStatus value into display text and a
 * StatusType for binding. A status arrives once through Init and later through SetStatusCommand,
 * and both paths run SetCurrentWeighStationStatus. That method updates the bound properties,
 * starts a background lookup of the current user, registers five local notifications, and then, in
 * a fire-and-forget task, saves the new decision as user settings keyed by that user's name. Every
 * property setter raises a change notification only when the value actually changes.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Security;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Inherits its core services and notification scheduler from OrientationAwareBasePageModel,
    /// which the constructor passes up, and reads _coreServices from there for authentication and
    /// settings.
    /// </summary>
    public class WeighStationTestPageModel : OrientationAwareBasePageModel
    {
        /// <summary>
        /// Bound by the page so a button can pass a WeighStationStatus as the command parameter;
        /// the setter names the property with a string literal rather than nameof.
        /// </summary>
        public ICommand SetStatusCommand
        {
            get { return setStatusCommand; }
            set
            {
                // Uses object equality, so assigning the same Command instance again raises no
                // notification.
                if (Equals(setStatusCommand, value))
                {
                    return;
                }

                setStatusCommand = value;
                RaisePropertyChanged("SetStatusCommand");
            }
        }

        public WeighStationStatus CurrentWeighStationStatus
        {
            get { return currentWeighStationStatus; }
            set
            {
                if (currentWeighStationStatus == value)
                {
                    return;
                }

                currentWeighStationStatus = value;
                RaisePropertyChanged(nameof(CurrentWeighStationStatus));
            }
        }
        public StatusType StatusType
        {
            get { return statusType; }
            set
            {
                if (statusType == value)
                {
                    return;
                }

                statusType = value;
                RaisePropertyChanged(nameof(StatusType));
            }
        }
        public string CurrentDescription
        {
            get { return currentDescription; }
            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a change
                // and is announced.
                if (string.Equals(currentDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentDescription = value;
                RaisePropertyChanged(nameof(CurrentDescription));
            }
        }

        public string CurrentInstruction
        {
            get { return currentInstruction; }
            set
            {
                if (string.Equals(currentInstruction, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentInstruction = value;
                RaisePropertyChanged(nameof(CurrentInstruction));
            }
        }

        public string CurrentReason
        {
            get { return currentReason; }
            set
            {
                if (string.Equals(currentReason, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentReason = value;
                RaisePropertyChanged(nameof(CurrentReason));
            }
        }

        public string SiteName
        {
            get { return siteName; }
            set
            {
                if (string.Equals(siteName, value, StringComparison.Ordinal))
                {
                    return;
                }

                siteName = value;
                RaisePropertyChanged(nameof(SiteName));
            }
        }

        /// <summary>
        /// Never changed by this class, yet it is saved as LastSiteName on every status change.
        /// </summary>
        private string siteName = "Lexington NB";

        public string MilesRemaining
        {
            get { return milesRemaining; }
            set
            {
                if (string.Equals(milesRemaining, value, StringComparison.Ordinal))
                {
                    return;
                }

                milesRemaining = value;
                RaisePropertyChanged(nameof(MilesRemaining));
            }
        }

        private string milesRemaining = "0.9";

        public string Logs
        {
            get { return logs; }
            set
            {
                if (string.Equals(logs, value, StringComparison.Ordinal))
                {
                    return;
                }

                logs = value;
                RaisePropertyChanged(nameof(Logs));
            }
        }
        /// <summary>
        /// Used only by SetCurrentWeighStationStatus to register the notifications.
        /// </summary>
        private readonly ILocalNotificationManager _localNotificationManager;
        /// <summary>
        /// Builds the command here so that it exists before the page binds to it.
        /// </summary>
        public WeighStationTestPageModel(ICoreServices coreServices,
                                      INotificationScheduler notificatonScheduler,
                                      ILocalNotificationManager localNotifManager)
                                          : base(coreServices,notificatonScheduler)
        {
            this.SetStatusCommand = new Command(SetStatus);
            _localNotificationManager = localNotifManager;
        }


        /// <summary>
        /// Any command parameter that is not a WeighStationStatus, null included, is silently
        /// ignored.
        /// </summary>
        private void SetStatus(object obj)
        {
            if (obj is WeighStationStatus status)
            {
                SetCurrentWeighStationStatus(status);
            }
        }


        /// <summary>
        /// initData must be a boxed WeighStationStatus; any other value, or null, makes the cast
        /// throw before any state changes.
        /// </summary>
        public override void Init(object initData)
        {
            var weighStation = (WeighStationStatus)initData;
            
            SetCurrentWeighStationStatus(weighStation);

            // The status is applied before the base Init runs, so the properties already hold
            // their values when the base class does its work.
            base.Init(initData);
        }
        ICommand setStatusCommand;
        WeighStationStatus currentWeighStationStatus;
        StatusType statusType;
        string currentReason;
        string currentDescription;
        string currentInstruction;
        string logs;


        /// <summary>
        /// Public, so callers outside the command path can also drive the screen and trigger the
        /// same save.
        /// </summary>
        public void SetCurrentWeighStationStatus(WeighStationStatus status)
        {
            // Cleared first so that only the NoDecision branch leaves a reason behind. A status
            // not listed in the switch keeps the previous description and instruction.
            CurrentReason = null;
            switch (status)
            {
                case WeighStationStatus.Approaching:
                    {
                        CurrentDescription = "APPROACHING";
                        CurrentInstruction = "WEIGH STATION";

                        break;
                    }
                case WeighStationStatus.Bypass:
                    {
                        CurrentDescription = "BYPASS";
                        CurrentInstruction = "OK TO KEEP DRIVING";

                        break;

                    }

                case WeighStationStatus.PullIn:
                    {
                        CurrentDescription = "PULL IN";
                        CurrentInstruction = "ENTER WEIGH STATION";

                        break;

                    }
                case WeighStationStatus.FollowRoadSigns:
                    {
                        CurrentDescription = "FOLLOW";
                        CurrentInstruction = "STATION ROAD SIGNS";

                        break;

                    }
                case WeighStationStatus.FollowTransponder:
                    {
                        CurrentDescription = "FOLLOW";
                        CurrentInstruction = "IN-CAB TRANSPONDER";

                        break;


                    }
                // Shows the same text as FollowRoadSigns. For example, NoDecision gives FOLLOW,
                // STATION ROAD SIGNS and NO DECISION, while FollowRoadSigns gives the first two
                // with a null reason.
                case WeighStationStatus.NoDecision:
                    {
                        CurrentDescription = "FOLLOW";
                        CurrentInstruction = "STATION ROAD SIGNS";
                        CurrentReason = "NO DECISION";

                        break;

                    }
            }
            // Collapses the six statuses into two display types: Approaching keeps its own, and
            // every decision status maps to Bypass.
            switch (status)
            {
                case WeighStationStatus.Approaching:
                    {
                        StatusType =  StatusType.Approaching;
                        break;
                    }
                // PullIn and the follow statuses also get StatusType.Bypass here, so StatusType
                // tells an approach from a decision, not which decision was made.
                case WeighStationStatus.Bypass:
                case WeighStationStatus.NoDecision:
                case WeighStationStatus.FollowTransponder:
                case WeighStationStatus.FollowRoadSigns:
                case WeighStationStatus.PullIn:
                    {
                        StatusType =  StatusType.Bypass;
                        break;
                    }
            }
            // Set after the text properties, so a handler for this property already sees the new
            // description, instruction and reason.
            CurrentWeighStationStatus = status;
            ApplicationUser user = null;
            // The lookup runs in the background, and the save task below awaits it before reading
            // user.
            var userLookup = Task.Run(async () => user = await this._coreServices.AuthenticationService.GetCurrentUser());
            // All five notifications are registered on every call, whatever the status, and the
            // calls do not depend on the user lookup.
            this._localNotificationManager.CreateApproachingWeighStationNotification("Approaching Weigh Station", "Weigh station ahead");
            this._localNotificationManager.CreateBypassNotification("BYPASS WEIGH STATION", "You are free to bypass the weigh station");
            this._localNotificationManager.CreateFollowSignsNotification("FOLLOW ROAD SIGNS", "Please follow the road signs");
            this._localNotificationManager.CreateFollowTransponderNotification("FOLLOW TRANSPONDER", "Please follow your transponder");
            this._localNotificationManager.CreatePullInNotification("PULL IN", "Please pull into the weigh station");
            // Discarded, so this method returns without waiting for the saves, and any exception
            // in them is not seen by the caller.
            _ = Task.Run(async () =>
            {
                await userLookup;
                // Uses DateTime.Now formatted with the current culture, so the stored text follows
                // the device's date format and local time. A failed lookup or a null user passes a
                // null username.
                await this._coreServices.AppSettingsService.SaveUserSetting("LastDecisionDate", DateTime.Now.ToString(CultureInfo.CurrentCulture), user?.Username);
                // Stores the enum's underlying integer as text. The property is read when the task
                // runs, not when this method was called, so a newer status set in between would be
                // the one saved.
                await this._coreServices.AppSettingsService.SaveUserSetting("LastWeighStationStatus", ((int)CurrentWeighStationStatus).ToString(), user?.Username);
                await this._coreServices.AppSettingsService.SaveUserSetting("LastDecisionDescription", CurrentDescription, user?.Username);
                await this._coreServices.AppSettingsService.SaveUserSetting("LastDecisionInstruction", CurrentInstruction, user?.Username);
                // CurrentReason is only set for NoDecision and is cleared for every other status.
                await this._coreServices.AppSettingsService.SaveUserSetting("LastDecisionReason", CurrentReason, user?.Username);
                await this._coreServices.AppSettingsService.SaveUserSetting("LastSiteName", SiteName, user?.Username);
            });
        }
    }
}
