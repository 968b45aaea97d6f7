// Stands in for Xamarin.FFImageLoading.Svg.Forms: SvgImageSource is a Forms stream image source
// giving the SVG's bytes. Missing art (a file not beside the app, a stream function giving null)
// is a blank SVG placeholder of the asked size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgImageSource : StreamImageSource
    {
        public static SvgImageSource FromFile(string file)
        {
            var path = Path.Combine(AppContext.BaseDirectory, file);
            return new SvgImageSource { Stream = token => Task.FromResult(File.Exists(path) ? File.OpenRead(path) : Blank(0, 0)) };
        }

        public static SvgImageSource FromStream(Func<Stream> streamFunc, int width = 0, int height = 0, bool resolutionDependent = true, Dictionary<string, string> replaceStringMap = null)
        {
            return new SvgImageSource { Stream = token => Task.Run(() => streamFunc() ?? Blank(width, height)) };
        }

        static Stream Blank(int width, int height)
        {
            var size = width > 0 && height > 0 ? $" width=\"{width}\" height=\"{height}\"" : string.Empty;
            return new MemoryStream(Encoding.UTF8.GetBytes($"<svg xmlns=\"http://www.w3.org/2000/svg\"{size}/>"));
        }
    }
}
