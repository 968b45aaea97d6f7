/*
 * Maps each of the four OrientationType values to a double held in a settable property, so one
 * converter instance can size an element per device kind and orientation. A size that is never set
 * is 0. ConvertBack throws.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class OrientationTypeToDoubleConverter : IValueConverter
    {
        public double PhonePortraitSize { get; set; }
        public double PhoneLandscapeSize { get; set; }
        public double TabletPortraitSize { get; set; }
        public double TabletLandscapeSize { get; set; }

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
