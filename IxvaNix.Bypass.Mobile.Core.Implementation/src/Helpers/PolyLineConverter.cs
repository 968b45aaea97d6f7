/*
 * Converts between geolocations and the encoded polyline text format: coordinates are scaled by
 * 100,000 to integers, zig-zag signed, split into 5-bit chunks with a continuation bit, and offset
 * by 63 into printable characters. The list Encode stores each point as a difference from the
 * previous one, and Decode adds those differences back. The single-point Encode stores absolute
 * values, which equals a one-point list, and DecodePoint reads pairs the same way but returns only
 * the final accumulated point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    /// <summary>
    /// This class is used to allow other apps to convert to polyline
    /// </summary>
    public static class PolyLineConverter
    {
        /// <summary>
        /// Decodes a string into a geolocation list
        /// </summary>
        /// <param name="polylineString">string to decode</param>
        /// <returns>list of geolocations</returns>
        public static IEnumerable<Geolocation> Decode(string polylineString)
        {
            // Decode is an iterator, so this check, like all decoding, runs on first enumeration
            // and not when Decode is called.
            if (string.IsNullOrEmpty(polylineString))
                throw new System.ArgumentNullException(nameof(polylineString));

            char[] polylineChars = polylineString.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;
            int sum;
            int shifter;

            while (index < polylineChars.Length)
            {
                // calculate next latitude
                sum = 0;
                shifter = 0;
                do
                {
                    // Subtracting 63 gives a 6-bit value; its low 5 bits are data placed at the
                    // current shift, and bit 32 means another chunk follows. For example, "gE"
                    // gives 40 (data 8, more follows), then 6, so sum = 8 | 6<<5 = 200.
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // A latitude that ends the string has no longitude after it, so that last partial
                // pair is dropped.
                if (index >= polylineChars.Length)
                    break;

                // An odd sum means negative: 200 gives +100 (0.001 degrees), while 1 gives ~0 =
                // -1.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                // calculate next longitude
                sum = 0;
                shifter = 0;
                do
                {
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // Stops only if the longitude ran out mid-value; a longitude that ends exactly at
                // the end of the string still yields a point.
                if (index >= polylineChars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                yield return new Geolocation
                {
                    Latitude = Convert.ToDouble(currentLat) / 1E5,
                    Longitude = Convert.ToDouble(currentLng) / 1E5,
                };
            }
        }
        /// <summary>
        /// Encodes a list into a string
        /// </summary>
        /// <param name="locations">Locations to code</param>
        /// <returns>encoded string</returns>
        public static string Encode(IEnumerable<Geolocation> locations)
        {
            StringBuilder str = new StringBuilder();

            // Doubles the value and inverts it when negative, so the low bit carries the sign; for
            // example, 100 becomes 200 and -1 becomes 1. The value is then written low 5 bits
            // first, with 0x20 set on every chunk except the last: 200 becomes "g" (8 | 0x20, plus
            // 63) and then "E" (6, plus 63).
            void encode(int diff)
            {
                var beforeFirstShift = diff << 1;

                if (diff < 0)
                    beforeFirstShift = ~beforeFirstShift;

                var rem = beforeFirstShift;

                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            }

            int lastLngE5 = 0;
            int lastLatE5 = 0;

            foreach (Geolocation loc in locations)
            {
                // Rounds to 1E-5 degrees before differencing, so the decoded values match these
                // rounded integers and not the original doubles.
                var lat = (int)Math.Round(loc.Latitude * 1E5);
                var lng = (int)Math.Round(loc.Longitude * 1E5);

                encode(lat - lastLatE5);
                encode(lng - lastLngE5);

                // The deltas track the rounded values, so rounding errors do not build up along
                // the line.
                lastLatE5 = lat;
                lastLngE5 = lng;
            }
            return str.ToString();
        }

        /// <summary>
        /// encodes one point into string
        /// </summary>
        /// <param name="point">point to encode</param>
        /// <returns>string</returns>
        public static string Encode(Geolocation point)
        {
            StringBuilder str = new StringBuilder();

            void encode(int diff)
            {
                var beforeFirstShift = diff << 1;

                if (diff < 0)
                    beforeFirstShift = ~beforeFirstShift;

                var rem = beforeFirstShift;

                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            }
            var lat = (int)Math.Round(point.Latitude * 1E5);
            var lng = (int)Math.Round(point.Longitude * 1E5);

            // No previous point exists, so the absolute values are encoded, which is the same as a
            // difference from zero.
            encode(lat);
            encode(lng);

            return str.ToString();
        }

        /// <summary>
        /// decodes one point from string
        /// </summary>
        /// <param name="point">string with encoded point</param>
        /// <returns>geolocation</returns>
        public static Geolocation DecodePoint(string point)
        {
            // Input validation
            if (string.IsNullOrEmpty(point))
                throw new ArgumentNullException(nameof(point));

            char[] chars = point.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;
            int sum;
            int shifter;

            // Accumulates every complete pair in the string, so for text holding several points
            // the result is the last point, not the first.
            while (index < chars.Length)
            {
                // calculate next latitude
                sum = 0;
                shifter = 0;
                do
                {
                    next5bits = chars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < chars.Length);

                if (index >= chars.Length)
                    break;

                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                // calculate next longitude
                sum = 0;
                shifter = 0;
                do
                {
                    next5bits = chars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < chars.Length);

                // The same end-of-input rules as Decode apply: a trailing latitude without its
                // longitude is ignored.
                if (index >= chars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;
            }

            return new Geolocation
            {
                Latitude = Convert.ToDouble(currentLat) / 1E5,
                Longitude = Convert.ToDouble(currentLng) / 1E5,
            };
        }
    }
}
