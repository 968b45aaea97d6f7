using System;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// Each instance gets a fresh GUID Id that only this class can reassign.
	/// </summary>
	public class TSPInfo
	{
		public string Vin { get; set; }

		// Generated internally
		public string Id { get; private set; } = Guid.NewGuid().ToString();

		public string Source { get; set; }
	}
}
