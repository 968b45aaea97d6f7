using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// Serialized with camelCase names, so the JSON fields are id and apiKey.
	/// </summary>
	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public class TspApiKey
	{
		public string Id { get; set; }

		public string ApiKey { get; set; }
	}
}
