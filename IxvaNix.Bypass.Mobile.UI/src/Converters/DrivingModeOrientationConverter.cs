/*
 * Binding converter that turns an OrientationType into a StackOrientation: both portrait kinds
 * stack vertically and every other value stacks horizontally. Only Convert is supported;
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class DrivingModeOrientationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing cast, so a null or non-OrientationType value throws here.
            var orientation = (OrientationType) value;
            if (orientation == OrientationType.PhonePortrait || orientation == OrientationType.TabletPortrait)
            {
                return StackOrientation.Vertical;
            }


            return StackOrientation.Horizontal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
