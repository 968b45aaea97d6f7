namespace IxvaNix.Bypass.Mobile.Core.Security
{
    /// <summary>
    /// All flags start false and ErrorMessage null. Nothing here stops them from being set in
    /// contradictory combinations.
    /// </summary>
    public class AuthenticationResult
    {
        public bool IsAuthenticated { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsNoInternetConnection { get; set; }

        public bool IsDueToCancellation { get; set; }
    }
}
