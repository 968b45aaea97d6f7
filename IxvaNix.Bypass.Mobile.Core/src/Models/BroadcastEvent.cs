using IxvaNix.Bypass.Mobile.Core.Interfaces;
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class BroadcastEvent : IBroadcastEvent
    {
        public String Id { get; set; }

        public String Name { get; set; }

        public Priority Priority { get; set; }

        /// <summary>
        /// AlertType holds the broadcast classification, not the category. The category text is in
        /// AlertTypeCategory.
        /// </summary>
        public BroadcastClassification AlertType { get; set; }

        public String AlertTypeCategory { get; set; }

        // Json representing the original alert data for the client containing the category, description and image
        public String AlertData { get; set; }

        public IsEnterOrExit EnterOrExit { get; set; }

        // Base64 Encoded string representation of the icon image as passed in on breadcast.
        public String AlertImageBase64 { get; set; }

        // Text Broadcast at the top of the alert (header)
        public String DisplayText1 { get; set; }

        public String DisplayText2 { get; set; }

        public String DisplayText3 { get; set; }
        /// <summary>
        /// MilesRemaining is a string, so it is shown as given with no numeric formatting here.
        /// </summary>
        public String MilesRemaining { get; set; }
    }
}
