using System.IO;
using Newtonsoft.Json;

namespace GARVAREN.Service.Helper
{
    /// <summary>
    /// Reads and writes the app's JSON files (user settings, favourites, recent locations).
    /// </summary>
    public static class JsonStore
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// Writes <paramref name="value"/> as JSON to <paramref name="path"/>, creating its folder.
        /// </summary>
        public static void Write<T>(string path, T value)
        {
            var json = JsonConvert.SerializeObject(value, Formatting.Indented);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json);
            }
        }

        /// <summary>
        /// The value kept in <paramref name="path"/>, or null when there is no such file or it is not valid JSON.
        /// </summary>
        public static T Read<T>(string path) where T : class
        {
            lock (FileLock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                try
                {
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }
    }
}
