// Stand-in for Xamarin.Essentials Share: the phone's share sheet; prints what is shared to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            // Unlike Xamarin.Essentials, which opens the platform share sheet, this stub only
            // prints the request and completes at once.
            Console.Out.WriteLine($"[share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
