namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// Only the message is kept, and other fields in an error body are ignored when deserializing.
	/// </summary>
	public class WebApiError
	{
		public string Message { get; set; }
	}
}
