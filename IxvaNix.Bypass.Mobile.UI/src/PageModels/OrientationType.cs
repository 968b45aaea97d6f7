/*
 * Device kind and orientation combinations, numbered zero to three.
 */
namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public enum OrientationType
    {
        PhonePortrait = 0,
        PhoneLandscape = 1,
        TabletPortrait = 2,
        TabletLandscape = 3
    }
}
