/*
 * Result of checking a user code: the username, its telematics provider, and flags for expired,
 * not matching, authenticated and validated.
 */
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class CodeValidationResponse
    {
        public string Username { get; set; }
        public TelematicsProvider TelematicsProvider { get; set; }
        public bool IsExpired { get; set; }
        public bool IsNotMatch { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool IsValidated { get; set; }
    }
}
