/*
 * Stores the app's files under one folder. That folder is taken from the TELVETO_DATA_DIR
 * environment variable, or else is a TELVETO folder under local application data. Every method
 * resolves its name through PathOf, which creates any missing folders on the way, including
 * subfolders named in the file name. Writes and downloads therefore need no prepared directory.
 */
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;

[assembly: Dependency(typeof(TELVETO.Services.SaveAndLoad))]
namespace TELVETO.Services
{
    /// <summary>
    /// ISaveAndLoad on the local file system: names are taken relative to the app's data folder.
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        /// <summary>
        /// Read on every call, so changing the variable redirects later file operations.
        /// </summary>
        static string Folder => Environment.GetEnvironmentVariable("TELVETO_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELVETO");

        static string PathOf(string filename)
        {
            var path = Path.Combine(Folder, filename);
            // GetFullPath makes a relative data folder resolve against the current directory
            // before its folders are created.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return path;
        }

        public bool FileExist(string filename) => File.Exists(PathOf(filename));

        public string LoadText(string filename) => File.ReadAllText(PathOf(filename));

        public void SaveText(string filename, string text) => File.WriteAllText(PathOf(filename), text);

        /// <summary>
        /// File.Delete does nothing when the file does not exist.
        /// </summary>
        public void DeleteFile(string filename) => File.Delete(PathOf(filename));

        public void DownloadFile(string url, string localPath, string authKey, string apiKey)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("API_Key", apiKey);
                client.DefaultRequestHeaders.Add("Auth_Key", authKey);
                // Blocks until the whole file is downloaded into memory. A non-success status
                // throws HttpRequestException, and then nothing is written.
                File.WriteAllBytes(PathOf(localPath), client.GetByteArrayAsync(url).GetAwaiter().GetResult());
            }
        }
    }
}
