/*
 * Fetches a named content file from the server's content endpoint and saves it under the data
 * folder before returning it. When the server can't be reached or answers with an error, the saved
 * copy is returned, or null when there is none.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    /// <summary>
    /// Content files from the server, kept under ApiSettings.DataFolder/content for when the server can't be reached.
    /// </summary>
    public class CachingService : ICachingService
    {
        public string GetContent(string fileName)
        {
            // Only the last segment of the name is kept on disk, so "a/b.json" is saved as
            // content/b.json.
            var path = Path.Combine(ApiSettings.DataFolder, "content", Path.GetFileName(fileName));
            try
            {
                // The whole name is escaped into the URL, and the call blocks until the reply
                // arrives.
                using (var response = ApiClient.Http.GetAsync($"{ApiSettings.BaseUrl}/api/content/{Uri.EscapeDataString(fileName)}").GetAwaiter().GetResult())
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, content);
                        return content;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                // server unreachable: the kept copy below
            }
            // A non-success status also ends here; other exceptions, such as disk errors, reach
            // the caller.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
