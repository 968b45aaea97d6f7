/*
 * Writes large, medium and small alert label sizes into the application resource dictionary, using
 * 28/18/16 on phones and 50/32/28 on any other idiom, and does so only on the first call of
 * Configure.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Helpers
{
    public static class DeviceAndOrientationResources
    {
        private static bool _initiallyConfigured;

        public static void Configure(double width, double height)
        {
            if (!_initiallyConfigured)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    App.Current.Resources["AlertLabelLarge"] = 28;
                    App.Current.Resources["AlertLabelMedium"] = 18;
                    App.Current.Resources["AlertLabelSmall"] = 16;
                }
                else
                {
                    App.Current.Resources["AlertLabelLarge"] =50;
                    App.Current.Resources["AlertLabelMedium"] = 32;
                    App.Current.Resources["AlertLabelSmall"] = 28;
                }
                // Set after the writes so every later call returns without touching the resources
                // again.
                _initiallyConfigured = true;
            }
        }
    }
}
