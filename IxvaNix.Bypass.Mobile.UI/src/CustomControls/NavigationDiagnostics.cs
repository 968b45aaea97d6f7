/*
 * Turns trip data into display strings and copies them onto a NavigationDiagnosticsViewModel.
 * OnTripUpdate reads a CurrentTrip, orders its points by timestamp and formats average,
 * first-to-last and current-segment speed, bearing, direction and distance. RenderContent then
 * pushes those strings to the view model. The fields are static, so all instances share one set of
 * values.
 */
using System.Linq;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using IxvaNix.Bypass.Mobile.UI.ContentViews;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    public class NavigationDiagnostics : ContentView
    {
        public NavigationDiagnostics()
        {
        }

        /// <summary>
        /// Each value stays "N/A" until an update computes it, and persists for the process
        /// lifetime across instances.
        /// </summary>
        private static string _averageSpeed = "N/A";
        private static string _averageDirection = "N/A";
        private static string _averageBearing = "N/A";
        private static string _currentSpeed = "N/A";
        private static string _currentDirection = "N/A";
        private static string _currentBearing = "N/A";
        private static string _currentDistance = "N/A";
        private static string _totalBearing = "N/A";
        private static string _totalDirection = "N/A";
        private static string _totalDistance = "N/A";
        private static int _trackedPoints = 0;

        public void Init()
        {
        }

        private void OnTripUpdate(ISiteListenerService arg1, CurrentTrip arg2)
        {
            // A null trip leaves every field at its last value.
            if (arg2 != null)
            {
                //track something along the way
                _trackedPoints = arg2.TripPoints.Count();
                // OrderBy is deferred, so First and Last each sort TripPoints again; First throws
                // InvalidOperationException when there are no points.
                var orderedByTime = arg2.TripPoints.OrderBy(x => x.Timestamp);
                var firstPoint = orderedByTime.First();
                var lastPoint = orderedByTime.Last();
                // Measures straight from the earliest to the latest point, not along the summed
                // path between them.
                var distanceBetweenFirstAndLast = GeolocationHelper.GetDistanceInMeters(firstPoint.Latitude,
                    firstPoint.Longitude, lastPoint.Latitude, lastPoint.Longitude);
                var totalBearingBetweenFirstAndLast = GeolocationHelper.GetBearingFromPoints(firstPoint.Latitude,
                    firstPoint.Longitude, lastPoint.Latitude, lastPoint.Longitude);

                _averageSpeed = GetMilesPerHour(arg2.AverageSpeed);
                _averageDirection = GeolocationHelper.GetDirectionFromBearing(arg2.AverageBearing).ToString();
                // Math.Round defaults to banker's rounding before the cast: 89.6 becomes 90, and
                // 88.5 becomes 88.
                _averageBearing = ((int) System.Math.Round(arg2.AverageBearing)).ToString();

                _totalDistance = distanceBetweenFirstAndLast.ToString();
                // A plain cast truncates instead of rounding, so a total bearing of 89.6 shows as
                // 89.
                _totalBearing = ((int) totalBearingBetweenFirstAndLast).ToString();
                _totalDirection =
                    GeolocationHelper.GetDirectionFromBearing(totalBearingBetweenFirstAndLast).ToString();

                // Current values are filled only when a significant current point exists; distance
                // runs from the significant previous point to that point.
                if (arg2.SignificantCurrentPoint != null)
                {
                    _currentSpeed = GetMilesPerHour(arg2.SignificantCurrentPoint.Speed);
                    _currentDirection = GeolocationHelper.GetDirectionFromBearing(arg2.SignificantCurrentPoint.Bearing)
                        .ToString();
                    _currentBearing = ((int) System.Math.Round(arg2.SignificantCurrentPoint.Bearing)).ToString();
                    _currentDistance = GeolocationHelper.GetDistanceInMeters(arg2.SignificantPreviousPoint.Latitude,
                            arg2.SignificantPreviousPoint.Longitude,
                            arg2.SignificantCurrentPoint.Latitude,
                            arg2.SignificantCurrentPoint.Longitude)
                        .ToString();
                }
                else
                {
                    // Only speed and bearing reset to "N/A"; current direction and distance keep
                    // whatever the last update set.
                    _currentSpeed = "N/A";
                    _currentBearing = "N/A";
                }
            }
        }

        private void RenderContent()
        {
            // Does nothing unless Content is a NavigationDiagnosticsView whose BindingContext is a
            // NavigationDiagnosticsViewModel, so both must be assigned first.
            if (Content is NavigationDiagnosticsView navigationDiagnosticsView &&
                navigationDiagnosticsView.BindingContext is NavigationDiagnosticsViewModel navigationDiagnosticsVm)
            {
                navigationDiagnosticsVm.AverageSpeed = _averageSpeed;
                navigationDiagnosticsVm.AverageDirection = _averageDirection;
                navigationDiagnosticsVm.AverageBearing = _averageBearing;

                navigationDiagnosticsVm.TotalDistance = _totalDistance;
                navigationDiagnosticsVm.TotalBearing = _totalBearing;
                navigationDiagnosticsVm.TotalDirection = _totalDirection;

                navigationDiagnosticsVm.CurrentSpeed = _currentSpeed;
                navigationDiagnosticsVm.CurrentDirection = _currentDirection;
                navigationDiagnosticsVm.CurrentBearing = _currentBearing;
                navigationDiagnosticsVm.CurrentDistance = _currentDistance;
            }
        }

        /// <summary>
        /// Metres per second times 3600 over 1000 gives km/h, and dividing by 1.60934 km per mile
        /// gives mph: 10 m/s is 36 km/h, about 22.37 mph, shown as "22".
        /// </summary>
        private string GetMilesPerHour(double mps)
        {
            var milesperhour = (mps * 60 * 60) / 1000 / 1.60934;
            return ((int) System.Math.Round(milesperhour)).ToString();
        }
    }
}
