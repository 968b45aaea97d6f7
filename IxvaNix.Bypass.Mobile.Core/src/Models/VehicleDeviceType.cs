namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// The same DeviceId and DeviceType pair as Vehicle, without change notification.
	/// </summary>
	public class VehicleDeviceType
	{
		public long DeviceId { get; set; }

		public DeviceType DeviceType { get; set; }
	}
}
