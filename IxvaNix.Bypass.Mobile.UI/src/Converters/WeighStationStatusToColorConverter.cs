/*
 * Converts a WeighStationStatus into a footer background Color looked up by key in application
 * resources. Bypass, Pullin and WeighingDueToTransponder each have their own key, while Error and
 * WeighingDueToAFatalError share the signs key. Any other status, such as Waiting, and any
 * non-status input including null, falls through to the default key.
 */
using System;
using System.Globalization;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Converters
{
    public class WeighStationStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type pattern lets null and other types skip the switch without a cast exception;
            // a missing resource key can still throw at lookup.
            if (value is WeighStationStatus enumStatus)
            {
                switch (enumStatus)
                {
                    case WeighStationStatus.Bypass:
                        return (Color) Application.Current.Resources["BypassDecisionFooterBackground"];
                    case WeighStationStatus.Pullin:
                        return (Color) Application.Current.Resources["PullinDecisionFooterBackground"];
                    case WeighStationStatus.WeighingDueToTransponder:
                        return (Color) Application.Current.Resources["TransponderDecisionFooterBackground"];
                    case WeighStationStatus.Error:
                        return (Color) Application.Current.Resources["SignsDecisionFooterBackground"];
                    case WeighStationStatus.WeighingDueToAFatalError:
                        return (Color) Application.Current.Resources["SignsDecisionFooterBackground"];
                }
            }

            // Reached for every status without a case, because the switch has no default branch.
            return (Color) Application.Current.Resources["DefaultDecisionFooterBackground"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
