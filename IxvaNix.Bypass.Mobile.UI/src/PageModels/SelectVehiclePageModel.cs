/*
 * Loads the vehicles the user can pick and filters them by license plate. Init fetches the full
 * list into AvailableVehicles and copies it into ListOfVehicles, the list the view shows. A search
 * rebuilds ListOfVehicles from AvailableVehicles by a case-insensitive substring match on the
 * plate, and NumberOfitem says whether anything is shown. While the page is visible, each
 * connectivity change either reloads the list and reapplies the current search, or shows the
 * offline message.
 */
using System;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using System.Collections.ObjectModel;
using IxvaNix.Bypass.Mobile.Core.Resources;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using Microsoft.AppCenter.Analytics;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Select vehicle page model.
    /// </summary>
    public partial class SelectVehiclePageModel : BasePageModel
    {
        private IVehicleService _vehicleService;
        private IAlertSettingsService _alertSettingService;
        private string searchedText;

        /// <summary>
        /// Gets or sets the searched text.
        /// </summary>
        /// <value>The searched text.</value>
        public string SearchedText
        {
            get => searchedText;
            set
            {
                if (string.Equals(searchedText, value, StringComparison.Ordinal))
                    return;

                searchedText = value;
                RaisePropertyChanged(nameof(SearchedText));
            }
        }

        private string vehicleLoadingMessage;

        /// <summary>
        /// Gets or sets vehicle loading message.
        /// </summary>
        public string VehicleLoadingMessage
        {
            get => vehicleLoadingMessage;
            set
            {
                if (string.Equals(vehicleLoadingMessage, value, StringComparison.Ordinal))
                    return;

                vehicleLoadingMessage = value;
                RaisePropertyChanged(nameof(VehicleLoadingMessage));
            }
        }

        /// <summary>
        /// True when the displayed list has at least one vehicle, not a count.
        /// </summary>
        private bool numberOfitem;

        /// <summary>
        /// Gets or sets a value indicating whether this Vehicle Number.
        /// </summary>
        public bool NumberOfitem
        {
            get => numberOfitem;
            set
            {
                if (numberOfitem == value)
                    return;

                numberOfitem = value;
                RaisePropertyChanged(nameof(NumberOfitem));
            }
        }

        /// <summary>
        /// The filtered list bound to the view; AvailableVehicles keeps the unfiltered result of
        /// the last fetch.
        /// </summary>
        private ObservableCollection<Vehicle> items;

        /// <summary>
        /// Gets or sets the list of vehicles
        /// </summary>
        public ObservableCollection<Vehicle> ListOfVehicles
        {
            get => items;
            set
            {
                if (object.Equals(ListOfVehicles, value))
                    return;

                items = value;
                RaisePropertyChanged(nameof(ListOfVehicles));
            }
        }

        private List<Vehicle> _recentVehciles;

        public List<Vehicle> RecentVehicles
        {
            get => _recentVehciles;
            set
            {
                if (object.Equals(RecentVehicles, value))
                    return;

                _recentVehciles = value;
                RaisePropertyChanged(nameof(RecentVehicles));
            }
        }

        private List<Vehicle> _availableVehciles;

        public List<Vehicle> AvailableVehicles
        {
            get => _availableVehciles;
            set
            {
                if (object.Equals(AvailableVehicles, value))
                    return;

                _availableVehciles = value;
                RaisePropertyChanged(nameof(AvailableVehicles));
            }
        }

        private ICommand searchCommand;

        public ICommand SearchCommand
        {
            get => searchCommand;
            set
            {
                if (object.Equals(searchCommand, value))
                    return;

                searchCommand = value;
                RaisePropertyChanged(nameof(SearchCommand));
            }
        }

        private ICommand selectedVehicleCommand;
        public ICommand SelectedVehicleCommand
        {
            get => selectedVehicleCommand;
            set
            {
                if (object.Equals(selectedVehicleCommand, value))
                    return;

                selectedVehicleCommand = value;
                RaisePropertyChanged(nameof(SelectedVehicleCommand));
            }
        }


    /// <summary>
    /// Choosing a vehicle passes the bound Vehicle to OnSelectedVehicle.
    /// </summary>
    public SelectVehiclePageModel(ICoreServices coreServices, IVehicleService vehicleService,
      INotificationScheduler notificatonScheduler, IAlertSettingsService alertSettingService) : base(coreServices, notificatonScheduler)
    {
      _vehicleService = vehicleService;
      _alertSettingService = alertSettingService;
      SelectedVehicleCommand = new Command<Vehicle>(OnSelectedVehicle);
      SearchCommand = new Command(()=>SearchCommandExecute());
    }

    /// <summary>
    /// The not-found message replaces the loading message after every fetch, whether or not
    /// vehicles came back. When the fetch returns null, ListOfVehicles and NumberOfitem keep their
    /// earlier values.
    /// </summary>
    public override async void Init(object initData)
        {
            base.Init(initData);
            VehicleLoadingMessage = AppResources.Vehicle_List_Loading;
            AvailableVehicles = await _vehicleService.Get();

            if (AvailableVehicles != null)
            {
                ListOfVehicles = new ObservableCollection<Vehicle>(AvailableVehicles);
                NumberOfitem = ListOfVehicles.Count > 0;
            }
            VehicleLoadingMessage = AppResources.Vehicles_Not_Found;
        }

        /// <summary>
        /// The current collection is cleared in place before filtering. A null search text becomes
        /// empty, which matches every plate. Both sides are upper-cased, so "ab" matches "XAB12".
        /// When nothing matches, the cleared collection stays and NumberOfitem becomes false. When
        /// AvailableVehicles is null, the list is only cleared.
        /// </summary>
        public void SearchCommandExecute()
        {
            if(ListOfVehicles != null)
                ListOfVehicles.Clear();

            if (SearchedText == null)
                SearchedText = String.Empty;

            if (AvailableVehicles != null)
            {
                var vehicles = AvailableVehicles?.FindAll(c => c.LicensePlate.ToUpper().Contains(SearchedText.ToUpper()));
                if (vehicles != null && vehicles.Count != 0)
                {
                    ListOfVehicles = new ObservableCollection<Vehicle>(vehicles);
                }
                // If ListOfVehicles is still null here because Init got no data, no vehicle is
                // counted.
                NumberOfitem = ListOfVehicles != null && ListOfVehicles.Count > 0;

            }
        }

        /// <summary>
        /// Inits the when has view.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Subscribed on each appearance and removed on each disappearance, so only a visible
            // page reacts to connectivity changes.
            CrossConnectivity.Current.ConnectivityChanged += RefreshList;

            base.ViewIsAppearing(sender, e);
        }
        /// <summary>
        /// When the device comes back online it refetches and reapplies the current search text.
        /// When it goes offline, the list is kept and only the message changes.
        /// </summary>
        private async void RefreshList(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                AvailableVehicles = await _vehicleService.Get();
                SearchCommandExecute();
            }
            else
            {
                VehicleLoadingMessage = AppResources.Internet_Not_Available;
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            CrossConnectivity.Current.ConnectivityChanged -= RefreshList;
        }
    }
}
