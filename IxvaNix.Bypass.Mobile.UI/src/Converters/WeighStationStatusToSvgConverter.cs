/*
 * Maps a WeighStationStatus to the Style resource for its icon: Waiting to ApproachingSvg; Pullin,
 * Bypass and WeighingDueToTransponder to their own styles; and both Error and
 * WeighingDueToAFatalError to SignsSvg. ConvertBack throws.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class WeighStationStatusToSvgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct unboxing cast, so null or a value of another type throws before the switch is
            // reached.
            switch ((WeighStationStatus) value)
            {
                case WeighStationStatus.Waiting:
                    return (Style) Application.Current.Resources["ApproachingSvg"];
                case WeighStationStatus.Pullin:
                    return (Style) Application.Current.Resources["PullinSvg"];
                case WeighStationStatus.Bypass:
                    return (Style) Application.Current.Resources["BypassSvg"];
                case WeighStationStatus.Error:
                    return (Style) Application.Current.Resources["SignsSvg"];
                case WeighStationStatus.WeighingDueToTransponder:
                    return (Style) Application.Current.Resources["TransponderSvg"];
                case WeighStationStatus.WeighingDueToAFatalError:
                    return (Style) Application.Current.Resources["SignsSvg"];
                // Any status without a case throws NotSupportedException, so a new enum member
                // needs its own case here or the conversion throws.
                default:
                    throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
