#nullable enable
namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class PkceInitResp
	{
		/// <summary>
		/// Null when the response carries no code.
		/// </summary>
		public string? Code { get; set; }

		public long CreatedAt { get; set; }
	}
}
