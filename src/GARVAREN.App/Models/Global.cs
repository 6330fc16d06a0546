using System.IO;
using GARVAREN.Service.Services;

namespace GARVAREN.App.Models
{
    /// <summary>
    /// Where the app keeps its files: in the user's application data, beside the sign-in token and cached content.
    /// </summary>
    public static class Global
    {
        public static string AppDataFolder => ApiSettings.DataFolder;

        public static string UserSettingsFile => Path.Combine(AppDataFolder, "usersettings.json");

        public static string FavoritesFile => Path.Combine(AppDataFolder, "favorites.json");

        public static string RecentsFile => Path.Combine(AppDataFolder, "recents.json");
    }
}
