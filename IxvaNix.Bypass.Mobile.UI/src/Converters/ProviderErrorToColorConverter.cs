/*
 * Chooses a Color from application resources: GenericTextColor for ProviderErrorStatusEnum.Empty,
 * ErrorColor for any other input, null included.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class ProviderErrorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ProviderErrorStatusEnum enumStatus && enumStatus == ProviderErrorStatusEnum.Empty)
            {
                // The resource indexer throws KeyNotFoundException if the key is absent, and the
                // cast throws if the entry is not a Color.
                return (Color) Application.Current.Resources["GenericTextColor"];
            }

            return (Color) Application.Current.Resources["ErrorColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
