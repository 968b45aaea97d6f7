/*
 * Telematics provider that, when no VIN is set, asks the OpenCab telematics service for it by
 * package name and throws if none results.
 */
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Implementation.Exceptions;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.TelematicsServiceProviders
{
    public class OpenCabTSP : BaseTSP
    {
        public OpenCabTSP(TelematicProviderConfiguration configuration)
            : base(configuration)
        {
        }

        public override async Task Initialize()
        {
            if (string.IsNullOrWhiteSpace(VIN))
            {
                var openCabService = FreshIOC.Container.Resolve<IOpenCabTelematicsService>();
                var vin = await openCabService.GetVinIdentifier(PackageName);
                // Any double-quote characters around the value are removed. A null result stays
                // null and leads to the exception below.
                VIN = vin?.Replace("\"", "");
            }

            if (string.IsNullOrWhiteSpace(VIN))
            {
                throw new ErrorRetrievingVinFromProviderException();
            }
        }
    }
}
