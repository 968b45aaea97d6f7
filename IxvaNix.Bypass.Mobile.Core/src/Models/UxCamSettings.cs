#nullable enable
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class UxCamSettings
	{
		public bool IsEnabled { get; set; }
		public List<string> ExcludeTspIds { get; set; }

		public UxCamSettings()
		{
			ExcludeTspIds = new List<string>();
		}

		/// <summary>
		/// The exclusion list overrides IsEnabled, so a listed TSP id is always disabled.
		/// </summary>
		public bool AmIEnabledForUse(string tspId)
		{
			if (ExcludeTspIds.Contains(tspId))
			{
				return false;
			}

			return IsEnabled;
		}
	}
}
