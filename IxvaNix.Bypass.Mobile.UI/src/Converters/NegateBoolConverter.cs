/*
 * Converter that inverts a boolean binding, treating null as false so that null returns true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null check short-circuits before the cast; a non-null value that is not a bool
            // throws InvalidCastException.
            if (value != null && (bool) value)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
