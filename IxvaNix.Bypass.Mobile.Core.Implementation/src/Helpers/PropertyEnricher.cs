/*
 * Adds a fixed set of string properties, given at construction, to every Serilog event it
 * enriches. A null dictionary gives an enricher that adds nothing.
 */
using System.Collections.Generic;

using Serilog.Core;
using Serilog.Events;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public class PropertyEnricher : ILogEventEnricher
    {
        private readonly Dictionary<string, string> _properties;

        public PropertyEnricher(Dictionary<string, string> properties)
        {
            _properties = properties ?? new Dictionary<string, string>();
        }

        public static PropertyEnricher Create(Dictionary<string, string> properties)
        {
            return new PropertyEnricher(properties);
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (_properties == null) { return; }
            foreach (var property in _properties)
            {
                // A property the event already carries is left untouched, so event-specific values
                // win over these defaults.
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(property.Key, property.Value));
            }
        }
    }
}
