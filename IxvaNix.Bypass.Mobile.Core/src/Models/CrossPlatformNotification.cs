/*
 * Reduces a notification to a message, a tag and one extra string.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class CrossPlatformNotification
    {
        public string Message { get; set; }
        public string Tag { get; set; }
        public string Extra { get; set; }
    }
}
