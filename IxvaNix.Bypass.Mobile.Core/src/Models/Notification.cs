/*
 * A message with an id and title. ExtraInfo is a public field that the constructor fills with an
 * empty dictionary.
 */
using System.Collections.Generic;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class Notification
    {
        public Notification() { ExtraInfo = new Dictionary<string, string>(); }

        public string Id { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }

        public Dictionary<string, string> ExtraInfo;
    }
}
