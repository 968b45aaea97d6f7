/*
 * Holds a list of bypass events and converts it to and from UTF-8 JSON bytes: Encode serializes
 * the current list, Decode replaces it from stored bytes, and Key gives a fixed storage name.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.DTOs
{
    public class ReliableBypassEvents
    {
        public List<BypassEvent> BypassEvents { get; private set; }

        public ReliableBypassEvents()
        {
        }

        public ReliableBypassEvents(List<BypassEvent> bypassEvents)
        {
            BypassEvents = bypassEvents;
        }

        public string Key => "ReliableMessagesStorage";

        public bool Decode(byte[] encodedData)
        {
            var serialized = Encoding.UTF8.GetString(encodedData, 0, encodedData.Length);
            BypassEvents = JsonConvert.DeserializeObject<List<BypassEvent>>(serialized);
            // Returns true whenever deserialization does not throw; JSON text "null" leaves
            // BypassEvents null.
            return true;
        }

        public byte[] Encode()
        {
            var serialized = JsonConvert.SerializeObject(BypassEvents);
            return Encoding.UTF8.GetBytes(serialized);
        }
    }
}
