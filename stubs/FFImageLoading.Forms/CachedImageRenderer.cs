// Stands in for Xamarin.FFImageLoading.Forms: CachedImageRenderer.Init. The phone stand-in draws
// no images, so there is no renderer to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
