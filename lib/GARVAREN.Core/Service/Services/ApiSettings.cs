using System;
using System.IO;

namespace GARVAREN.Service.Services
{
    /// <summary>
    /// Where the provider's API is (the one base-URL setting) and where the client keeps its token and content.
    /// </summary>
    public static class ApiSettings
    {
        /// <summary>The environment variable GARVAREN_API_URL, else http://127.0.0.1:5087.</summary>
        public static string BaseUrl { get; set; } =
            (Environment.GetEnvironmentVariable("GARVAREN_API_URL") ?? "http://127.0.0.1:5087").TrimEnd('/');

        public static string DataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARVAREN");
    }
}
