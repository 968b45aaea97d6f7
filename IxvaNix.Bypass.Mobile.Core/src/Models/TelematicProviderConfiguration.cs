#nullable enable

using System;
using System.Linq;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public record TelematicProviderConfiguration
	{
		public TelematicsProvider Provider { get; init; }
		public string Name { get; init; }

		public bool IsAppToAppIntegration { get; init; } = true;

		public PPPermissions[] RequiredPermissions { get; init; }
			= TelematicProviderConfigurationHelpers.DefaultPermissions;


		public string PackageName { get; init; } = string.Empty;

		/// <summary>
		/// A null permission list yields false instead of throwing.
		/// </summary>
		public bool IsDrawOverRequired => RequiredPermissions?.Contains(PPPermissions.DrawOver) ?? false;

		public string? IncomingDeepLinkPath { get; init; }
		public string? LaunchDeepLink { get; init; }

		public ReturnToTspBehavior ReturnToTSPOnAlertQueueCleared { get; init; }
			= ReturnToTspBehavior.Launch;

		public ReturnToTspBehavior ReturnToTSPOnDriveMode { get; init; }
			= ReturnToTspBehavior.Launch;

		public string[] Platforms { get; init; } = new[] { "Android" };

		public bool IsAllowedToManuallyIntegrate { get; init; } = true;
		public bool IsForegroundIxvaNixForDecisions { get; init; } = true;
		public bool BroadcastDriveModeHeartbeatIntents { get; init; }
	}

	public static class TelematicProviderConfigurationHelpers
	{
		/// <summary>
		/// Every configuration that keeps the default shares this one array, so changing an element
		/// changes them all.
		/// </summary>
		public static readonly PPPermissions[] DefaultPermissions
			= { PPPermissions.Notifications, PPPermissions.Location };

		public static bool IsDeepLinkMatch(
			this TelematicProviderConfiguration config, string uriString)
		{
			if (string.IsNullOrWhiteSpace(config.IncomingDeepLinkPath))
				return false;
			var appSchemeEnd = uriString.IndexOf(
				"://", StringComparison.OrdinalIgnoreCase);
			uriString = uriString.Substring(appSchemeEnd + 3);
			return uriString.StartsWith(
				config.IncomingDeepLinkPath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Every other setting keeps its default: Android only, notification and location
		/// permissions, and Launch on both returns.
		/// </summary>
		public static TelematicProviderConfiguration GetOpenCabTelematicProviderConfiguration(string appName, string package)
		{
			return new TelematicProviderConfiguration
			{
				Name = appName,
				Provider = TelematicsProvider.OpenCab,
				PackageName = package,
				IsAppToAppIntegration = true
			};
		}
	}
}
