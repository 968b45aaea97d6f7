// Stands in for Xam.Plugin.Media: the Plugin.Media.Abstractions types the app uses (the media
// interface, the camera options, the taken file, the missing-permission exception).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool AllowCropping { get; set; }

        public bool SaveMetaData { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params string[] permissions)
            : base($"{string.Join(", ", permissions)} permission(s) are required.")
        {
        }
    }
}
