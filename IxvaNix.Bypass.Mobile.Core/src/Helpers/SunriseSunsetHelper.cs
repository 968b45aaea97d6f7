using System;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    /// <summary>
    /// Sunrise and sunset by the sunrise equation (solar noon from the mean anomaly and the
    /// equation of centre, hour angle for the sun's centre 0.833 degrees below the horizon).
    /// Times are of day in the device's time zone; null where the sun does not rise or set that
    /// day (polar day or night). Longitude is positive east.
    /// </summary>
    public static class SunriseSunsetHelper
    {
        private static readonly DateTime J2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        public static TimeSpan? GetSunrise(double latitude, double longitude)
        {
            return GetSunrise(latitude, longitude, DateTime.Today);
        }

        public static TimeSpan? GetSunset(double latitude, double longitude)
        {
            return GetSunset(latitude, longitude, DateTime.Today);
        }

        public static TimeSpan? GetSunrise(double latitude, double longitude, DateTime date)
        {
            return Calculate(latitude, longitude, date, true);
        }

        public static TimeSpan? GetSunset(double latitude, double longitude, DateTime date)
        {
            return Calculate(latitude, longitude, date, false);
        }

        private static TimeSpan? Calculate(double latitude, double longitude, DateTime date, bool sunrise)
        {
            // Days from J2000 to the local noon of the date, then the mean solar noon there.
            double days = Math.Round((new DateTime(date.Year, date.Month, date.Day, 12, 0, 0, DateTimeKind.Utc) - J2000).TotalDays);
            double meanSolarNoon = days - longitude / 360.0;

            double meanAnomaly = Normalize(357.5291 + 0.98560028 * meanSolarNoon);
            double m = ToRadians(meanAnomaly);
            double centre = 1.9148 * Math.Sin(m) + 0.0200 * Math.Sin(2 * m) + 0.0003 * Math.Sin(3 * m);
            double eclipticLongitude = ToRadians(Normalize(meanAnomaly + centre + 180.0 + 102.9372));
            double solarTransit = meanSolarNoon + 0.0053 * Math.Sin(m) - 0.0069 * Math.Sin(2 * eclipticLongitude);

            double sinDeclination = Math.Sin(eclipticLongitude) * Math.Sin(ToRadians(23.4397));
            double cosDeclination = Math.Cos(Math.Asin(sinDeclination));
            double phi = ToRadians(latitude);
            double cosHourAngle = (Math.Sin(ToRadians(-0.833)) - Math.Sin(phi) * sinDeclination) / (Math.Cos(phi) * cosDeclination);

            if (cosHourAngle < -1 || cosHourAngle > 1)
            {
                return null;
            }

            double hourAngleDays = Math.Acos(cosHourAngle) * 180.0 / Math.PI / 360.0;
            double eventDays = sunrise ? solarTransit - hourAngleDays : solarTransit + hourAngleDays;

            DateTime utc = J2000.AddDays(eventDays);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local).TimeOfDay;
        }

        private static double Normalize(double degrees)
        {
            degrees %= 360.0;
            return degrees < 0 ? degrees + 360.0 : degrees;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
