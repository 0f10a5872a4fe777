namespace TELVETO.Services
{
    /// <summary>
    /// Local files of the app (DependencyService).
    /// </summary>
    public interface ISaveAndLoad
    {
        bool FileExist(string filename);
        string LoadText(string filename);
        void SaveText(string filename, string text);
        void DeleteFile(string filename);
        /// <summary>
        /// localPath is resolved like the other file names, and both keys are sent as request
        /// headers.
        /// </summary>
        void DownloadFile(string url, string localPath, string authKey, string apiKey);
    }
}
