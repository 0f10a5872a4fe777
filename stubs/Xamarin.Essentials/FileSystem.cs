// Stand-in for Xamarin.Essentials FileSystem: the app's cache folder, a real folder under the temp dir.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(Path.GetTempPath(), "TELVETO", "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
