/*
 * Platform service that extracts a telematics provider from an Android intent and integrates the
 * provider an intent describes.
 */
using Android.Content;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.TelematicsServiceProviders;

namespace IxvaNix.Bypass.Mobile.Droid.Services.Interfaces
{
    public interface ITSPPlatformService
    {
        Task<ITSP> GetTSPFromIntent(Intent oIntent);
        Task IntegrateTSP(Intent intent);
    }
}
