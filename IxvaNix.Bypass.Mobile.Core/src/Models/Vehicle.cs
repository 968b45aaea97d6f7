#nullable enable
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// Setters return early on unchanged values, so listeners hear only real changes. String
	/// compares are ordinal, so "abc" to "ABC" still notifies.
	/// </summary>
	public class Vehicle : INotifyPropertyChanged
	{
		private string? _vin;
		private string? _licensePlate;
		private string? _baseState;
		private int _accountNumber;
		private DeviceType _deviceType;
		private long _deviceId;

		[JsonProperty("licensePlate")]
		public string? LicensePlate
		{
			get => _licensePlate;
			set
			{
				if (string.Equals(_licensePlate, value, StringComparison.Ordinal))
				{
					return;
				}

				_licensePlate = value;
				OnPropertyChanged();
			}
		}

		public string? BaseState
		{
			get => _baseState;
			set
			{
				if (string.Equals(_baseState, value, StringComparison.Ordinal))
				{
					return;
				}

				_baseState = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The JSON name differs from the property. "vehicleIdentificationNumber" maps to Vin.
		/// </summary>
		[JsonProperty("vehicleIdentificationNumber")]
		public string? Vin
		{
			get => _vin;
			set
			{
				if (string.Equals(_vin, value, StringComparison.Ordinal))
				{
					return;
				}

				_vin = value;
				OnPropertyChanged();
			}
		}

		public int AccountNumber
		{
			get => _accountNumber;
			set
			{
				if (_accountNumber == value)
				{
					return;
				}

				_accountNumber = value;
				OnPropertyChanged();
			}
		}

		public DeviceType DeviceType {
			get => _deviceType;
			set
			{
				if (_deviceType == value)
				{
					return;
				}

				_deviceType = value;
				OnPropertyChanged();
			}
		}

		public long DeviceId {
			get => _deviceId;
			set
			{
				if (_deviceId == value)
				{
					return;
				}

				_deviceId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// BaseState "TX", plate "12", Vin "V1", DeviceId 5 gives "Plate: TX|12 Vin: V1 DeviceId:
		/// 5". Without a plate part the result starts with a space. A DeviceId of zero or less is
		/// left out, and all parts empty gives "".
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			if (!string.IsNullOrEmpty(BaseState) || !string.IsNullOrEmpty(LicensePlate))
			{
				builder.Append("Plate: " + BaseState + "|" + LicensePlate);
			}
			if (!string.IsNullOrEmpty(Vin))
			{
				builder.Append(" Vin: " + Vin);
			}
			if (DeviceId > 0)
			{
				builder.Append($" DeviceId: {DeviceId}");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Keeps subscribers out of binary serialization of the vehicle.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
