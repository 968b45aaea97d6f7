namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class CodeChallenge
	{
		public string DeviceId { get; set; }

		public string Challenge { get; set; }

		public string TspId { get; set; }

		/// <summary>
		/// Values are stored as given, with no null checks.
		/// </summary>
		public CodeChallenge(string deviceId, string challenge, string tspId)
		{
			DeviceId = deviceId;
			Challenge = challenge;
			TspId = tspId;
		}
	}
}
