/*
 * Holds the active telematics mode in one static field shared across the process, with ZONAR and
 * GEOTAB as its known values.
 */
namespace IxvaNix.Bypass.Mobile.Core
{
    public class TelematicsMode
    {
        public const string ZONAR = "Zonar";

        public const string GEOTAB = "Geotab";

        private static string _current;

        /// <summary>
        /// The value is null until it is first set, and the setter accepts any string.
        /// </summary>
        public static string Current
        {
            get { return _current; }
            set { _current = value; }
        }
    }
}
