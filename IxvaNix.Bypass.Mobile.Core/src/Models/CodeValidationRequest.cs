/*
 * Pairs a user code with a password, and the constructor sets both together.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class CodeValidationRequest
    {
        public CodeValidationRequest(string code, string password)
        {
            UserCode = code;
            Password = password;
        }

        public string UserCode { get; set; }
        public string Password { get; set; }
    }
}
