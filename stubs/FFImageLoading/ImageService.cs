// Stands in for Xamarin.FFImageLoading: ImageService.Instance and its configuration (the
// HttpClient images would be downloaded with), and loading an image from a stream into a bitmap
// drawable (the Android stand-in draws nothing: the stream is read, the bitmap is blank, of the
// size the data resolver asks for).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        Configuration _config = new Configuration();

        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Configuration configuration)
        {
            _config = configuration;
        }

        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream) => new TaskParameter(stream);
    }
}

namespace FFImageLoading.Work
{
    public interface IDataResolver
    {
        int Width { get; }

        int Height { get; }
    }

    public class TaskParameter
    {
        readonly Func<CancellationToken, Task<Stream>> _stream;
        IDataResolver _resolver;

        public TaskParameter(Func<CancellationToken, Task<Stream>> stream) => _stream = stream;

        public TaskParameter WithCustomDataResolver(IDataResolver resolver)
        {
            _resolver = resolver;
            return this;
        }

        public TaskParameter BitmapOptimizations(bool enabled) => this;

        public async Task<BitmapDrawable> AsBitmapDrawableAsync()
        {
            using (var stream = await _stream(CancellationToken.None))
                await stream.CopyToAsync(Stream.Null);
            return new BitmapDrawable(Bitmap.CreateBitmap(Math.Max(_resolver?.Width ?? 1, 1), Math.Max(_resolver?.Height ?? 1, 1), Bitmap.Config.Argb8888));
        }
    }
}
