// Stands in for Xamarin.Essentials Platform (its Android part): the current activity is the one
// the phone shows (Android.Host.Phone.CurrentActivity). Permission requests are answered at once
// (see Permissions), so no request waits for OnRequestPermissionsResult.
using Android.App;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => Phone.CurrentActivity;

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
