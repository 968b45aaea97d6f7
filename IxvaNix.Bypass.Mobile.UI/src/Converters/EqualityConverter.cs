/*
 * Converter yielding a boxed bool: true when the bound value equals ConverterParameter under
 * object.Equals, which also counts two nulls as equal. ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
