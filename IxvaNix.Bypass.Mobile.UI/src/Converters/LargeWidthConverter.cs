/*
 * Picks one of two configured strings by screen width rather than by the bound value, which is
 * ignored.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class LargeWidthConverter : IValueConverter
    {
        public string SmallValue { get; set; }

        public string LargeValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A width of exactly 400 still gives SmallValue and 401 gives LargeValue; properties
            // left unset yield null.
            if (App.ScreenWidth <= 400)
            {
                return SmallValue;
            }
            else
            {
                return LargeValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
