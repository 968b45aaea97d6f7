/*
 * Converter giving false only for ProviderErrorStatusEnum.Empty and true for everything else,
 * including null and values of another type.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class ProviderErrorCodeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type pattern fails for null, so null falls through to true instead of throwing.
            if (value is ProviderErrorStatusEnum enumStatus && enumStatus == ProviderErrorStatusEnum.Empty)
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
