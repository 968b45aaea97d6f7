/*
 * Telematics provider whose Initialize polls the provider app for the VIN when none is set and
 * throws if it is still empty.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class OmnitracsTSP : BaseTSP
    {
        public OmnitracsTSP(TelematicProviderConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Counts the reads made in the current Initialize; each call resets it to 1.
        /// </summary>
        private int attempts;

        public override async Task Initialize()
        {
            attempts = 1;
            if (string.IsNullOrWhiteSpace(VIN))
            {
                VIN = NativeInteractionService.GetVinFromThirdPartyApp(Configuration);

                // At most six reads: the first, then five retries 800 ms apart, about 4 s of
                // waiting in all.
                while (string.IsNullOrWhiteSpace(VIN) && attempts <= 5)
                {
                    attempts++;

                    await Task.Delay(800);

                    VIN = NativeInteractionService.GetVinFromThirdPartyApp(Configuration);
                }
            }

            if (string.IsNullOrWhiteSpace(VIN))
            {
                throw new ErrorRetrievingVinFromProviderException();
            }
        }
    }
}
