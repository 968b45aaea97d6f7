/*
 * Telematics providers as stored numbers; aliases share values, so PPMobile and NotDetected equal
 * None and Ignition equals Omnitracs.
 */
using System.ComponentModel.DataAnnotations;

namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    public enum TelematicsProvider
    {
        None = 0,
        NONE = None,
        NotDetected = None,
        PPMobile = None,

        Omnitracs = 1,
        Omnitracs_OTR = Omnitracs,
        Ignition = Omnitracs,

        Pedigree = 2,
        Pedigree_Scoutr = Pedigree,

        OpenCab = 3,

        GenericLaunchIntentTSP = 4,

        Testid = 5,

        Eroad = 6,
        EROAD = Eroad,

        Samsara = 7,

        /// <summary>
        /// ShortName gives a display label; only Geotab and PlatformScience carry one, and Ixvanix
        /// shares value 9.
        /// </summary>
        [Display(ShortName = "Geotab")]
        Geotab = 8,

        [Display(ShortName = "Platform Science")]
        PlatformScience = 9,
        Ixvanix = PlatformScience,

        Google = 10,

        Zonar = 11,

        Unknown = 12
    }
}
