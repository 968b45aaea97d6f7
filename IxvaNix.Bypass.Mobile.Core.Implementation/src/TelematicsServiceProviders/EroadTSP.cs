/*
 * Telematics provider that uses BaseTSP's launch and return behavior unchanged, with no overrides.
 */
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class EroadTSP : BaseTSP
    {
        public EroadTSP(TelematicProviderConfiguration configuration)
            : base(configuration)
        {
        }
    }
}
