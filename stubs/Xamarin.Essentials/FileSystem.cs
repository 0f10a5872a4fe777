// Stand-in for Xamarin.Essentials FileSystem: the app's cache folder, a real folder under the temp dir (one per run).
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(Path.GetTempPath(), "TELVETO", "cache-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
