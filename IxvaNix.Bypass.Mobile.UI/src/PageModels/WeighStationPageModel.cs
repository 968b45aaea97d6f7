/*
 * Shows the state of a weigh station site. Init copies the fields of a SiteAlertModel passed in as
 * init data, then subscribes to "SITE_ALERT_MODEL_UPDATE" messages from IDrivingModeStateService.
 * Each message copies a newer model into the same bindable properties through
 * UpdatePropertiesFromModel. The subscription is removed in the finalizer, and the app lifecycle
 * methods do nothing.
 */
using System;
using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class WeighStationPageModel : OrientationAwareBasePageModel, IAppLifeCycle
    {
        #region FIELDS
        StatusType statusType;
        WeighStationStatus currentWeighStationStatus;
        string currentDescription;
        string currentInstruction;
        string currentReason;
        string siteName;
        string milesRemaining;
        /// <summary>
        /// Logs has a public setter, but UpdatePropertiesFromModel never changes it.
        /// </summary>
        string logs;
        #endregion FIELDS
        
        #region PROPERTIES
        public StatusType StatusType
        {
            get => statusType;
            set
            {
                if (statusType == value)
                    return;
                
                statusType = value;
                RaisePropertyChanged(nameof(StatusType));
            }
        }
        
        public WeighStationStatus CurrentWeighStationStatus
        {
            get => currentWeighStationStatus;
            set
            {
                if (currentWeighStationStatus == value)
                    return;
                
                currentWeighStationStatus = value;
                RaisePropertyChanged(nameof(CurrentWeighStationStatus));
            }
        }

        public string CurrentDescription
        {
            get => currentDescription;
            set
            {
                // Ordinal comparison: "Open" and "OPEN" count as different and raise a
                // notification.
                if (string.Equals(currentDescription, value, StringComparison.Ordinal))
                    return;
                
                currentDescription = value;
                RaisePropertyChanged(nameof(CurrentDescription));
            }
        }
        
        public string CurrentInstruction
        {
            get => currentInstruction;
            set
            {
                if (string.Equals(currentInstruction, value, StringComparison.Ordinal))
                    return;
                
                currentInstruction = value;
                RaisePropertyChanged(nameof(CurrentInstruction));
            }
        }
        
        public string CurrentReason
        {
            get => currentReason;
            set
            {
                if (string.Equals(currentReason, value, StringComparison.Ordinal))
                    return;
                
                currentReason = value;
                RaisePropertyChanged(nameof(CurrentReason));
            }
        }
        
        public string SiteName
        {
            get => siteName;
            set
            {
                if (string.Equals(siteName, value, StringComparison.Ordinal))
                    return;
                
                siteName = value;
                RaisePropertyChanged(nameof(SiteName));
            }
        }
        
        public string MilesRemaining
        {
            get => milesRemaining;
            set
            {
                if (string.Equals(milesRemaining, value, StringComparison.Ordinal))
                    return;
                
                milesRemaining = value;
                RaisePropertyChanged(nameof(MilesRemaining));
            }
        }
        
        public string Logs
        {
            get => logs;
            set
            {
                if (string.Equals(logs, value, StringComparison.Ordinal))
                    return;
                
                logs = value;
                RaisePropertyChanged(nameof(Logs));
            }
        }
        #endregion PROPERTIES

        #region LIFECYCLE
        /// <summary>
        /// Adds nothing to the base constructor; the message subscription waits until Init.
        /// </summary>
        public WeighStationPageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler) : base(coreServices, notificatonScheduler)
        {
         
        }
	
        /// <summary>
        /// The unsubscribe sits in the finalizer, so it runs when the garbage collector finalizes
        /// the instance, not when the page is left.
        /// </summary>
        ~WeighStationPageModel()
        {
            MessagingCenter.Unsubscribe<IDrivingModeStateService, SiteAlertModel>(this,
                "SITE_ALERT_MODEL_UPDATE");
        }

        public override void Init(object initData)
        {
            // The base Init runs before this page reads its data.
            base.Init(initData);

            // The as cast yields null when initData is null or not a SiteAlertModel;
            // UpdatePropertiesFromModel then returns early and the properties keep their defaults.
            var s = initData as SiteAlertModel;

            // The sender is null because this is a direct call rather than a message.
            UpdatePropertiesFromModel(null, s);
            
            // Subscribing after the first copy lets each later message overwrite the values taken
            // from initData.
            MessagingCenter.Subscribe<IDrivingModeStateService, SiteAlertModel>(this,
                "SITE_ALERT_MODEL_UPDATE", UpdatePropertiesFromModel);
        }
        
        /// <summary>
        /// A null model is ignored. Otherwise each property is copied only when it differs, and its
        /// setter raises one notification. For example, if only MilesRemaining changes from "3.2"
        /// to "2.9", only MilesRemaining notifies.
        /// </summary>
        void UpdatePropertiesFromModel(IDrivingModeStateService sender, SiteAlertModel currentSite)
        {
            if (currentSite == null)
                return;

            if (StatusType != currentSite.StatusType)
            {
                StatusType = currentSite.StatusType;
            }
            if (CurrentWeighStationStatus != currentSite.CurrentWeighStationStatus)
            {
                CurrentWeighStationStatus = currentSite.CurrentWeighStationStatus;
            }

            if (CurrentDescription != currentSite.CurrentDescription)
            {
                CurrentDescription = currentSite.CurrentDescription;
            }

            if (CurrentInstruction != currentSite.CurrentInstruction)
            {
                CurrentInstruction = currentSite.CurrentInstruction;
            }

            if (CurrentReason != currentSite.CurrentReason)
            {
                CurrentReason = currentSite.CurrentReason;
            }

            if (SiteName != currentSite.SiteName)
            {
                SiteName = currentSite.SiteName;
            }

            if (MilesRemaining != currentSite.MilesRemaining)
            {
                MilesRemaining = currentSite.MilesRemaining;
            }
        }
        #endregion LIFECYCLE
        
        #region IAppLifeCycle

        /// <summary>
        /// Start, OnForeground and OnBackground have empty bodies, so lifecycle calls leave the
        /// page state unchanged.
        /// </summary>
        public void Start()
        {
        }
    
        public void OnForeground()
        {
        }
    
        public void OnBackground()
        {    
        }
        #endregion IAppLifeCycle
    }
}
