using System.Collections.Generic;
using IxvaNix.Bypass.Mobile.Core;
using System;
using Xamarin.Forms;
using Serilog;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers {

    /// <summary>
    /// This interface is used for trakcing toll related alert messages
    /// </summary>
    public static class TollAlertTracker
    {
        static TollAlertTracker()
        {
             _tollEventTimeList = new List<System.DateTime>();
        }
        public static List<System.DateTime> _tollEventTimeList;

        /// <summary>
        /// Used to set the flag when ever there is a TollAlert triggerd
        /// </summary>
        public static void SetTollAlertFlag()
        {
            // Uses local time, not UTC, so entries move with time zone and daylight-saving
            // changes.
            System.DateTime dateTime = System.DateTime.Now;
            
            _tollEventTimeList.Add(dateTime);
        }
    }
}
