/*
 * Wraps a single API key string.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class ApiKey
    {
        public string Key { get; set; }
    }
}
