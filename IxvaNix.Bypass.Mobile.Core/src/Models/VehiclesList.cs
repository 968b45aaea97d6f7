using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class VehiclesList : ObservableCollection<Vehicle>
	{
		private string _listHeading;
		public string ListHeading
		{
			get => _listHeading;
			set
			{
				if (string.Equals(_listHeading, value, StringComparison.Ordinal))
				{
					return;
				}

				_listHeading = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ListHeading)));
			}
		}

		/// <summary>
		/// Items are added straight to the inner list, so no per-item change events fire during
		/// construction. A null items list throws.
		/// </summary>
		public VehiclesList(string listHeading, List<Vehicle> items)
		{
			ListHeading = listHeading;
			foreach (var item in items)
			{
				Items.Add(item);
			}
		}
	}
}
