/*
 * Picks a fixed text Color for each WeighStationStatus, sorting the six listed statuses into two
 * colors built from hex strings. A null or non-status value throws on the cast, and an unlisted
 * status throws NotSupportedException.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class WeighStationStatusToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((WeighStationStatus) value)
            {
                // Pullin, Bypass and WeighingDueToAFatalError share the first color; Waiting,
                // Error and WeighingDueToTransponder share the second.
                case WeighStationStatus.Pullin:
                case WeighStationStatus.Bypass:
                case WeighStationStatus.WeighingDueToAFatalError:
                    return Color.FromHex("#FFFFFF");
                case WeighStationStatus.Waiting:
                case WeighStationStatus.Error:
                case WeighStationStatus.WeighingDueToTransponder:
                    return Color.FromHex("#50A150");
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
