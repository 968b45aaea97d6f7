/*
 * Maps each of the four OrientationType values to a GridLength held in a settable property, for
 * row or column sizes that change with device kind and orientation. A size left unset is the
 * default GridLength struct, whose value is 0. ConvertBack throws.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class OrientationTypeToGridLengthConverter : IValueConverter
    {
        public GridLength PhonePortraitSize { get; set; }
        public GridLength PhoneLandscapeSize { get; set; }
        public GridLength TabletPortraitSize { get; set; }
        public GridLength TabletLandscapeSize { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing cast throws on null or on a value of another type.
            var orientation = (OrientationType) value;
            switch (orientation)
            {
                case OrientationType.PhonePortrait:
                    return PhonePortraitSize;
                case OrientationType.PhoneLandscape:
                    return PhoneLandscapeSize;
                case OrientationType.TabletPortrait:
                    return TabletPortraitSize;
                case OrientationType.TabletLandscape:
                    return TabletLandscapeSize;
                // Any other numeric value of the enum falls back to the phone landscape size
                // instead of throwing.
                default:
                    return PhoneLandscapeSize;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
