// Stands in for Xamarin.FFImageLoading: ImageService.Instance and its configuration (the
// HttpClient images would be downloaded with).
using System.Net.Http;
using FFImageLoading.Config;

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
    }
}
