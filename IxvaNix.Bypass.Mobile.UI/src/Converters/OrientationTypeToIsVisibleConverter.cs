/*
 * Returns true when the bound orientation matches VisibleOrientationType or either optional
 * alternative, so one element can be shown for up to three orientations and hidden for the rest.
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class OrientationTypeToIsVisibleConverter : IValueConverter
    {
        public OrientationType VisibleOrientationType { get; set; }
        public OrientationType? VisibleOrientationAlternativeType { get; set; }
        public OrientationType? VisibleOrientationAlternativeType2 { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var orientation = (OrientationType) value;
            // An unset VisibleOrientationType is the enum's zero value, so it still matches that
            // one orientation.
            var shouldBeVisible = (orientation == VisibleOrientationType);
            // Alternatives left null are skipped rather than compared; with only
            // VisibleOrientationType set to PhonePortrait, a PhoneLandscape input gives false.
            if (VisibleOrientationAlternativeType != null)
            {
                shouldBeVisible = shouldBeVisible || orientation == (OrientationType) VisibleOrientationAlternativeType;
            }

            if (VisibleOrientationAlternativeType2 != null)
            {
                shouldBeVisible = shouldBeVisible ||
                                  orientation == (OrientationType) VisibleOrientationAlternativeType2;
            }

            return shouldBeVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
