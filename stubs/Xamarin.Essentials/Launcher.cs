// Stands in for Xamarin.Essentials Launcher and Share: the phone would switch to another app, so
// the stand-in prints one line naming what was opened or shared.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        protected FileBase(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest(string title, ReadOnlyFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }

        public ReadOnlyFile File { get; }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }

        public ShareFile File { get; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] open {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[launcher] open file {request.File.FullPath} ({request.Title})");
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        /// <summary>
        /// Always true here; Xamarin.Essentials gives false when no installed app can open the URI.
        /// </summary>
        public static async Task<bool> TryOpenAsync(Uri uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[share] file {request.File.FullPath} ({request.Title})");
            return Task.CompletedTask;
        }
    }
}
