/*
 * Carries the minimum required and minimum recommended app version strings.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class AppVersionSupport
    {
        public string MinimumRequired { get; set; }
        public string MinimumRecommended { get; set; }
    }
}
