// Stands in for Xamarin.FFImageLoading.Svg.Forms: SvgCachedImage is a plain Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : Image
    {
    }
}
