/*
 * Supplies Android images for a PackageNameSource by loading the launcher icon of the installed
 * app named by PackageName. The Bitmap overload draws that icon at its intrinsic size into an
 * ARGB_8888 bitmap on a thread-pool task, and the ImageView overload sets the drawable directly. A
 * null or empty package name produces a null bitmap or leaves the view unchanged.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Graphics;

using IxvaNix.Bypass.Mobile.UI.CustomControls;

using Xamarin.Forms.Platform.Android;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class PackageImageSourceService
    {
        public PackageImageSourceService()
        {
        }
    }

    public class PackageNameSourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(Xamarin.Forms.ImageSource imagesource, Android.Content.Context context, System.Threading.CancellationToken cancelationToken = default)
        {
            // The source must be a PackageNameSource; any other type throws InvalidCastException.
            var packageName = ((PackageNameSource)imagesource).PackageName;

            if (!String.IsNullOrEmpty(packageName))
            {
                // GetApplicationInfo throws PackageManager.NameNotFoundException for a package
                // that is not installed, and it is not caught here.
                using (var pm = Application.Context.PackageManager)
                using (var info = pm.GetApplicationInfo(packageName, PackageInfoFlags.MetaData))
                using (var drawable = info.LoadIcon(pm))
                {
                    Bitmap bitmap = null;

                    // The drawing runs off the calling thread; the drawable is disposed only after
                    // the awaited task finishes, because the using block encloses the await.
                    await Task.Run(() =>
                    {
                        // Render the bitmap
                        bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
                        using (Canvas c = new Canvas(bitmap))
                        {
                            // The bounds match the canvas, and so the bitmap, which makes the icon
                            // fill it at its intrinsic size.
                            drawable.SetBounds(0, 0, c.Width, c.Height);
                            drawable.Draw(c);
                        }
                    });

                    return bitmap;
                }
            }

            return null;
        }

        public Task LoadImageAsync(Xamarin.Forms.ImageSource imagesource, Android.Widget.ImageView imageView, System.Threading.CancellationToken cancellationToken = default)
        {
            var packageName = ((PackageNameSource)imagesource).PackageName;

            if (!String.IsNullOrEmpty(packageName))
            {
                // The icon is set synchronously before the completed task is returned.
                using (var pm = Application.Context.PackageManager)
                {
                    var info = pm.GetApplicationInfo(packageName, PackageInfoFlags.MetaData);

                    imageView.SetImageDrawable(info.LoadIcon(pm));
                }
            }

            return Task.FromResult(true);
        }
    }
}
