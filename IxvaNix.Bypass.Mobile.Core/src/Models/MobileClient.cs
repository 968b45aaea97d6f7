/*
 * Holds an access token and the UTC time it expires.
 */
using System;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class MobileClient
    {
        public string AccessToken { get; set; }
        public DateTime AccessTokenValidUntil { get; set; }

        /// <summary>
        /// True once 60 seconds or fewer remain, or after expiry. For example, 30 seconds left
        /// gives true and 90 gives false.
        /// </summary>
        public bool AccessTokenNeedsToBeRefreshed => AccessTokenValidUntil.Subtract(DateTime.UtcNow).TotalSeconds <= 60;
    }
}
