using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Core.Security
{
    /// <summary>
    /// The token endpoint's answer: the tokens and user fields on success, error and
    /// error_description on failure.
    /// </summary>
    public class AuthenticationAgentResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds the access token stays valid.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("member_id")]
        public string MemberId { get; set; }

        [JsonProperty("external_provider")]
        public string ExternalProvider { get; set; }

        /// <summary>
        /// Only Error decides failure. A response with an empty error counts as success even if no
        /// access token came back. JsonIgnore keeps this computed flag out of any serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public bool IsError => !string.IsNullOrEmpty(Error);
    }
}
