// Stands in for Xam.Plugin.Media: CrossMedia.Current. The camera is the device's, so taking a
// photo saves a blank 8x8 JPEG where the camera app would (Pictures/<Directory>/<Name> in the
// app's data folder, numbered when the name is taken), prints one line and returns that file.
// It needs the camera permission of the Xamarin.Essentials stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> Implementation = new Lazy<IMedia>(() => new MediaImplementation());

        public static IMedia Current => Implementation.Value;

        sealed class MediaImplementation : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
                    throw new MediaPermissionException(nameof(Permissions.Camera));

                var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Pictures", options.Directory ?? string.Empty)).FullName;
                var name = options.Name;
                var path = Path.Combine(folder, name);
                for (var i = 1; File.Exists(path); i++)
                    path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)}_{i}{Path.GetExtension(name)}");

                File.WriteAllBytes(path, BlankJpeg());
                Console.WriteLine($"[camera] photo taken: {path}");
                return new MediaFile(path);
            }

            /// <summary>A baseline JPEG of one white 8x8 block.</summary>
            static byte[] BlankJpeg()
            {
                var jpeg = new List<byte> { 0xFF, 0xD8 };                                            // start of image
                jpeg.AddRange(new byte[] { 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00,    // JFIF header
                                           0x01, 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00 });
                jpeg.AddRange(new byte[] { 0xFF, 0xDB, 0x00, 0x43, 0x00 });                          // quantization table 0:
                jpeg.AddRange(Enumerable.Repeat((byte)1, 64));                                       //   all ones
                jpeg.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08,    // 8x8, 8 bit, one
                                           0x01, 0x01, 0x11, 0x00 });                               //   grey component
                jpeg.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x00, 0x01 });                    // DC table: one code,
                jpeg.AddRange(new byte[15]);                                                         //   "0" = size 10
                jpeg.Add(0x0A);
                jpeg.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, 0x10, 0x01 });                    // AC table: one code,
                jpeg.AddRange(new byte[15]);                                                         //   "0" = end of block
                jpeg.Add(0x00);
                jpeg.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00 }); // start of scan
                jpeg.AddRange(new byte[] { 0x7F, 0x0F });                                            // DC 1016 (white), end of block
                jpeg.AddRange(new byte[] { 0xFF, 0xD9 });                                            // end of image
                return jpeg.ToArray();
            }
        }
    }
}
