using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Security
{
    /// <summary>
    /// The signed-in user with the tokens of the sign-in service; the access token and its
    /// refresh rule are those of the MobileClient. Username "{ALLUSERS}" marks a TSP session,
    /// whose MemberId is the VIN and ExternalProvider the TSP.
    /// </summary>
    public class ApplicationUser : MobileClient
    {
        public string Username { get; set; }

        public string RefreshToken { get; set; }

        public string EmailAddress { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MemberId { get; set; }

        public string ExternalProvider { get; set; }

        /// <summary>
        /// First and last name, or the username when both are empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                var name = $"{FirstName} {LastName}".Trim();
                return string.IsNullOrEmpty(name) ? Username : name;
            }
        }
    }
}
