// Stands in for Xamarians.CropImage (Android): CropImageServiceAndroid.Initialize, which gives the
// crop screen the activity to start from. The stand-in's crop shows no screen (see CropImageService).
using Android.App;

namespace Xamarians.CropImage.Droid
{
    public static class CropImageServiceAndroid
    {
        public static void Initialize(Activity activity)
        {
        }
    }
}
