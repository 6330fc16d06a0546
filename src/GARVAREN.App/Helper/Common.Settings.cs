using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GARVAREN.App.Extension;
using GARVAREN.App.Models;
using GARVAREN.Entity.Models;

namespace GARVAREN.Service.Helper
{
    /// <summary>
    /// The user settings (with the saved sign-in), favourites and recent locations, kept as JSON files in Global.AppDataFolder.
    /// </summary>
    public static partial class Common
    {
        /// <summary>
        /// Kept at three because the tray menu has one handler per recent location,
        /// recentEventHandler1 to 3.
        /// </summary>
        internal const int MaxRecents = 3;

        /// <summary>
        /// The user's settings, read from disk at first use (defaults when none are saved).
        /// </summary>
        public static UserSettings UserSettings { get; set; } = JsonStore.Read<UserSettings>(Global.UserSettingsFile) ?? new UserSettings();

        /// <summary>
        /// Favourite locations of the locations list.
        /// </summary>
        public static List<LocationModel> lstFavoriteLocation { get; set; } = new List<LocationModel>();

        /// <summary>
        /// Favourites taken off the list since they were last saved.
        /// </summary>
        public static List<LocationModel> PendingRemoveFavoriteList { get; set; }

        /// <summary>
        /// Details of the connection the app found up when it started.
        /// </summary>
        public static BgVpnDetails bgVpnModel { get; set; } = new BgVpnDetails();

        /// <summary>
        /// Writes the user settings to disk; with <paramref name="recordSignIn"/> they also record whether the user is signed in,
        /// which decides the sign-in at the next start.
        /// </summary>
        public static Task SaveSettings(bool recordSignIn = false)
        {
            // Only when asked; otherwise the saved IsLoggedIn is written as it stands.
            if (recordSignIn)
            {
                // Signed in means both a live session and a login reply; if either is missing,
                // false is recorded.
                UserSettings.IsLoggedIn = AtomModel.IsLoggedIn && loginReply != null;
            }
            JsonStore.Write(Global.UserSettingsFile, UserSettings);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The saved sign-in (UserSettings is read from disk on first use and written by SaveSettings): true when the
        /// user was signed in.
        /// </summary>
        public static Task<bool> ReadUserLoginDetail()
        {
            // A saved IsLoggedIn without a login reply counts as signed out.
            return Task.FromResult(UserSettings.IsLoggedIn && loginReply != null);
        }

        /// <summary>
        /// Hands the kill switch, network analysis and split tunnelling settings to the session (AtomModel), which the
        /// connections read before the settings screen is opened.
        /// </summary>
        public static void LoadUserSettings()
        {
            // Only the session's copies are set here; nothing is saved.
            AtomModel.IsIksEnable = UserSettings.IsIksEnable;
            AtomModel.IsEnableNetworkAnalysis = UserSettings.IsEnableNetworkAnalysis;
            AtomModel.IsSplitEnable = UserSettings.IsSplitEnable;
            AtomModel.SelectedAppsForSplit = UserSettings.SelectedApps;
        }

        /// <summary>
        /// Forgets the sign-in saved on disk when it was <paramref name="username"/>'s, the account switched away from,
        /// so its VPN password is not kept for another account.
        /// </summary>
        public static Task RemoveLoginResponse(string username)
        {
            // Works on the file, not on the in-memory UserSettings, which keeps its own
            // loginReply.
            var saved = JsonStore.Read<UserSettings>(Global.UserSettingsFile);
            // Cleared only when username differs, ignoring case, from the selected VPN user name.
            // With no selected name, every non-null username differs.
            if (saved?.loginReply != null && !string.Equals(username, SelectedVpnUsername?.username, StringComparison.OrdinalIgnoreCase))
            {
                // The flag is cleared with the reply, as ReadUserLoginDetail needs both.
                saved.loginReply = null;
                saved.IsLoggedIn = false;
                JsonStore.Write(Global.UserSettingsFile, saved);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts every preference back to its default and forgets the recent locations; the sign-in stays.
        /// </summary>
        public static async Task ClearPreference()
        {
            var previous = UserSettings;
            // Everything except the sign-in and the RandomBit pair goes back to its default.
            UserSettings = new UserSettings
            {
                loginReply = previous.loginReply,
                IsLoggedIn = previous.IsLoggedIn,
                RandomBit = previous.RandomBit,
                IsRandomBitGenerated = previous.IsRandomBitGenerated
            };
            // Recents are emptied before saving, so the file and the tray menu both show none.
            AtomModel.LocationsRecent = new List<LocationModel>();
            SaveRecentLocation();
            // Saved without recordSignIn, so the copied IsLoggedIn is kept.
            await SaveSettings();
        }

        /// <summary>
        /// Reads the favourite locations from disk.
        /// </summary>
        public static Task ReadFavoriteJson()
        {
            // A null read, meaning no favourites are saved, gives an empty list.
            lstFavoriteLocation = JsonStore.Read<List<LocationModel>>(Global.FavoritesFile) ?? new List<LocationModel>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the favourites and clears the pending removals, which the written list now
        /// reflects.
        /// </summary>
        public static void SaveFavorites()
        {
            JsonStore.Write(Global.FavoritesFile, lstFavoriteLocation ?? new List<LocationModel>());
            PendingRemoveFavoriteList = null;
        }

        /// <summary>
        /// Reads the recent locations from disk.
        /// </summary>
        public static Task ReadRecentJson()
        {
            // A null read gives an empty list, so later code can enumerate it.
            AtomModel.LocationsRecent = JsonStore.Read<List<LocationModel>>(Global.RecentsFile) ?? new List<LocationModel>();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the recent locations to disk and shows them in the tray menu.
        /// </summary>
        public static void SaveRecentLocation()
        {
            JsonStore.Write(Global.RecentsFile, AtomModel.LocationsRecent ?? new List<LocationModel>());
            // The tray menu lists recents only while signed in.
            if (AtomModel.IsLoggedIn)
            {
                // true replaces the recents already shown.
                AddRecentMenuItem(true);
            }
        }

        public static void AddRecentCountryToList(string country, string nasIdentifier, bool gotThumbsUp = false, bool gotThumbsDown = false)
        {
            // Matched by name or slug, ignoring case; an unknown country is still recorded under
            // the given text.
            var match = AtomModel.Countries?.FirstOrDefault(x => string.Equals(x.Name, country, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.CountrySlug, country, StringComparison.OrdinalIgnoreCase));
            AddRecent(match, country, false, nasIdentifier, gotThumbsUp, gotThumbsDown);
        }

        public static void AddRecentCityToList(string city, string nasIdentifier, bool gotThumbsUp = false, bool gotThumbsDown = false)
        {
            var match = AtomModel.Cities?.FirstOrDefault(x => string.Equals(x.Name, city, StringComparison.OrdinalIgnoreCase));
            AddRecent(match, city, true, nasIdentifier, gotThumbsUp, gotThumbsDown);
        }

        /// <summary>
        /// Puts the location first among the recent locations (once), keeping the last MaxRecents.
        /// </summary>
        private static void AddRecent(LocationsBaseModel match, string name, bool isCity, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown)
        {
            // A null or empty name records nothing.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var location = new LocationModel();
            // The known location's properties are copied first, so the lines below override them.
            match?.CopyProperties(location);
            location.Name = match?.Name ?? name;
            // With no match the slug is empty rather than null.
            location.CountrySlug = match?.CountrySlug ?? string.Empty;
            location.IsCity = isCity;
            location.NasIdentifier = nasIdentifier;
            location.GotThumbsUp = gotThumbsUp;
            location.GotThumbsDown = gotThumbsDown;
            location.ProtocolSupported = true;
            // Local time; the list and the tray are ordered by it, newest first.
            location.DateCreated = DateTime.Now;
            // Drops an earlier entry of the same name and kind, ignoring case; a city and a
            // country with the same name are both kept.
            var recents = (AtomModel.LocationsRecent ?? new List<LocationModel>())
                .Where(x => x.IsCity != isCity || !string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase));
            // For example, recents A, B, C and a new D give D, A, B: the new entry is the newest,
            // and entries past MaxRecents are dropped.
            AtomModel.LocationsRecent = new[] { location }.Concat(recents).OrderByDescending(x => x.DateCreated).Take(MaxRecents).ToList();
        }

        /// <summary>
        /// Marks which recent locations have a server for the selected protocol (AtomModel.Countries and Cities are listed for it).
        /// </summary>
        public static void SetProtocolSupportedBitInRecentLocation()
        {
            foreach (var location in AtomModel.LocationsRecent ?? new List<LocationModel>())
            {
                // Matched by name only, ignoring case; a null list marks the location unsupported.
                location.ProtocolSupported = location.IsCity
                    ? AtomModel.Cities?.Any(x => string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase)) == true
                    : AtomModel.Countries?.Any(x => string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase)) == true;
            }
        }

        /// <summary>
        /// Takes the details of the connection found up at start from the VPN session; the time it was made is not known
        /// after a restart, so its duration counts from now.
        /// </summary>
        public static Task ReadBgVpnDetails()
        {
            // ConnectedTime is now, in UTC, so a duration counted from it starts at zero.
            bgVpnModel = new BgVpnDetails
            {
                ConnectedProtocol = AtomModel.DialedProtocolForConnectionDetails,
                Obfuscation = AtomModel.IsObfuscatedServer ? "Enabled" : "Disabled",
                ConnectedTime = DateTime.UtcNow
            };
            return Task.CompletedTask;
        }

        public class BgVpnDetails
        {
            public string ConnectedProtocol { get; set; }

            public string Obfuscation { get; set; }

            /// <summary>
            /// When the connection was made (UTC).
            /// </summary>
            public DateTime ConnectedTime { get; set; }
        }
    }
}
