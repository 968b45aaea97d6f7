using System;
using System.Collections.Generic;

namespace IxvaNix.Common.Geofencing
{
	/// <summary>
	/// Payload describing which fence fired and which trip point caused it.
	/// </summary>
	public class TriggerEventArgs : EventArgs
	{
		public TriggerEventArgs()
		{
		}

		/// <summary>
		/// Id of the fence that was triggered
		/// </summary>
		/// <value>The identifier.</value>
		public string Id { get; set; }

		/// <summary>
		/// The trip point that triggered the fence
		/// </summary>
		public TripPoint TriggeredBy { get; set; }

		public IDictionary<string, string> Metadata { get; set; }
	}
}
