using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	public class SiteSync : BaseOfflineSyncModel, Core.Interfaces.IAlert
	{
		public int SiteId { get; set; }

		public string SiteName { get; set; }

		public bool IsRfid { get; set; }

		public double SiteDistance { get; set; }

		public double RampEntranceLongitude { get; set; }

		public double RampEntranceLatitude { get; set; }

		public double SiteEntranceLongitude { get; set; }

		public double SiteEntranceLatitude { get; set; }

		public double? WimLongitude { get; set; }

		public double? WimLatitude { get; set; }

		public double? WimDistance { get; set; }

		public DirectionOfTravel DirectionOfTravel { get; set; }

		public double? IcnLatitude { get; set; }

		public double? IcnLongitude { get; set; }

		public bool WimSite { get; set; }

		public int WIMTimeout { get; set; }

		public int IdFromSite { get; set; }

		public double SiteExitLongitude { get; set; }

		public double SiteExitLatitude { get; set; }

		public double SiteExitRadius { get; set; }

		public double? ComplianceLatitude { get; set; }

		public double? ComplianceLongitude { get; set; }

		public double? ComplianceDistance { get; set; }

		public ComplianceType ComplianceType { get; set; }

		public SiteExitType SiteExitType { get; set; }

		/// <summary>
		/// The getter always returns Priority.Site and the setter discards its value, so neither
		/// assignment nor deserialization can change a site's priority.
		/// </summary>
		public Priority Priority { get => Priority.Site; set { } }

		/// <summary>
		/// Marked as the Azure Mobile Apps version column, which the sync client sends for
		/// optimistic concurrency checks.
		/// </summary>
		[Microsoft.WindowsAzure.MobileServices.Version]
		public override string Version { get; set; }

		public string AlertTypeCategory => AppConstants.Settings.AlertTypeCategorySite;

		/// <summary>
		/// A site alert is shown by default until something sets this to false.
		/// </summary>
		private bool _shouldShow = true;
		public bool ShouldShow
		{
			get => _shouldShow;
			set => _shouldShow = value;
		}
	}
}
