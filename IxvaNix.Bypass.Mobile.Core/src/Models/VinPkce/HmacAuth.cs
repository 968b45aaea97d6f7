namespace IxvaNix.Bypass.Mobile.Core.Models.VinPkce
{
	/// <summary>
	/// Carries the HMAC hash and its fields. Nothing here computes or checks it.
	/// </summary>
	public class HmacAuth
	{
		public string Nonce { get; set; }

		public string DeviceId { get; set; }

		public string TspId { get; set; }

		public string HmacHash { get; set; }

		public string Vin { get; set; }

		public long RequestTs { get; set; }

		/// <summary>
		/// The id of the TSP API key the HMAC is made with (TspApiKey.Id).
		/// </summary>
		public string ApiKeyId { get; set; }
	}
}
