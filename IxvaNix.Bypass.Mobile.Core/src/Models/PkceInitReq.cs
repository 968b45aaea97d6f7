namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class PkceInitReq
	{
		public string DeviceId { get; set; }

		public string TspId { get; set; }

		public string Vin { get; set; }

		/// <summary>
		/// Values are stored as given, with no null or format checks.
		/// </summary>
		public PkceInitReq(string deviceId, string tspId, string vin)
		{
			DeviceId = deviceId;
			TspId = tspId;
			Vin = vin;
		}
	}
}
