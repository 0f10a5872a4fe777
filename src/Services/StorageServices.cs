/*
 * Reads and writes text files through the ISaveAndLoad service resolved from DependencyService,
 * storing objects as JSON text that callers deserialize themselves.
 */
using Newtonsoft.Json;
using TELVETO.Model;
using System.Net.Http;
using Xamarin.Forms;

namespace TELVETO.Services
{
    public static class StorageHelperServices
    {
        /// <summary>
        /// Returns the file's text, or an empty string when the file is absent;
        /// FileNotFoundException is ignored, but other exceptions reach the caller.
        /// </summary>
        public static string GetLocallyCached(string filename)
        {
            string data = string.Empty;
            try
            {
                if (DependencyService.Get<ISaveAndLoad>().FileExist(filename))
                {
                    data = DependencyService.Get<ISaveAndLoad>().LoadText(filename);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
            }
			return data;
		}

        /// <summary>
        /// Writes payload as JSON only when the file is absent, or when it exists and
        /// overwriteifExist is true, in which case it is deleted first; an existing file without
        /// overwrite is left as it is, and every exception is swallowed.
        /// </summary>
        public static void SetLocallyCached(object payload, string filename, bool overwriteifExist = false)
        {
            try
            {
                if (DependencyService.Get<ISaveAndLoad>().FileExist(filename)&overwriteifExist)
                {
                	DependencyService.Get<ISaveAndLoad>().DeleteFile(filename);
                    var data = JsonConvert.SerializeObject(payload);
                    DependencyService.Get<ISaveAndLoad>().SaveText(filename, data);
                }
                else if (!DependencyService.Get<ISaveAndLoad>().FileExist(filename))
                {
                	var data = JsonConvert.SerializeObject(payload);
                	DependencyService.Get<ISaveAndLoad>().SaveText(filename,data);
                }
            }
            catch
            {

            }
        }
    }
}
