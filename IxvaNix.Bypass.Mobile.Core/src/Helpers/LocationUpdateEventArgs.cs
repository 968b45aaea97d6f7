using System;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    /// <summary>
    /// Point stays null unless whoever raises the event sets it.
    /// </summary>
    public class LocationUpdateEventArgs : EventArgs
    {
        public TripPoint Point { get; set; }
    }
}
