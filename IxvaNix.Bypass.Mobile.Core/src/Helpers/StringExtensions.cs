namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Cuts a text longer than maxLength to maxLength characters, the suffix included.
        /// </summary>
        public static string Truncate(this string value, int maxLength, string suffix = "")
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }

            suffix = suffix ?? "";
            if (suffix.Length >= maxLength)
            {
                return value.Substring(0, maxLength);
            }

            return value.Substring(0, maxLength - suffix.Length) + suffix;
        }
    }
}
