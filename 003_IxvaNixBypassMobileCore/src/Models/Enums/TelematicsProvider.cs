using System.ComponentModel.DataAnnotations;

namespace IxvaNix.Bypass.Mobile.Core.Models.Enums
{
    /// <summary>
    /// None = 0 is the default, meaning no provider is selected; Display short names give the
    /// display text for members that have one.
    /// </summary>
    public enum TelematicsProvider
    {
        None,

        Omnitracs,

        Pedigree,

        OpenCab,

        GenericLaunchIntentTSP,

        Testid,

        Eroad,

        Samsara,

        [Display(ShortName = "Geotab")]
        Geotab,

        [Display(ShortName = "Platform Science")]
        PlatformScience
    }
}
