// Stands in for Xamarians.CropImage: the crop is the device's own screen, so the image is left as
// it is, one line printed and its path given back.
using System;
using System.Threading.Tasks;

namespace Xamarians.CropImage
{
    public class CropImageService
    {
        public static CropImageService Instance { get; } = new CropImageService();

        public Task<string> CropImage(string imagePath)
        {
            Console.WriteLine($"[crop] {imagePath}");
            return Task.FromResult(imagePath);
        }
    }
}
