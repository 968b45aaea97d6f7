// Stands in for Xamarin.FFImageLoading.Svg (Android): SvgDataResolver, which turns SVG data into a
// bitmap of the given size.
using FFImageLoading.Work;

namespace FFImageLoading.Svg.Platform
{
    public class SvgDataResolver : IDataResolver
    {
        public SvgDataResolver(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
