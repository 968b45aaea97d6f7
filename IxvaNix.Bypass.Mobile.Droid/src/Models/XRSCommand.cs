using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxvaNix.Bypass.Mobile.Droid.Models
{
    /// <summary>
    /// A command for the in-cab fleet app: its parameters, sent as one JSON object.
    /// </summary>
    public class XRSCommand
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>();

        public string Command { get; private set; }

        public void AddParam(string key, string value)
        {
            _params[key] = value;
        }

        public void BuildCommand()
        {
            Command = JsonConvert.SerializeObject(_params);
        }
    }
}
