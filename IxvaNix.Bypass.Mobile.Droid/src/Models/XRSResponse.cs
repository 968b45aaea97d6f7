using System.Collections.Generic;
using IxvaNix.Bypass.Mobile.Droid.Constants;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Droid.Models
{
    /// <summary>
    /// A response or event of the in-cab fleet app: a JSON object of values. ResponseValues is null
    /// when the text is not one.
    /// </summary>
    public class XRSResponse
    {
        public XRSResponse(string response)
        {
            try
            {
                ResponseValues = string.IsNullOrEmpty(response) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
            }
            catch (JsonException)
            {
                ResponseValues = null;
            }
        }

        public IDictionary<string, string> ResponseValues { get; }

        public bool IsSuccessful()
        {
            return ResponseValues != null
                && ResponseValues.TryGetValue(XRSCommandConstants.RESULT_KEY, out var result)
                && result == XRSCommandConstants.RESULT_SUCCESS;
        }
    }
}
