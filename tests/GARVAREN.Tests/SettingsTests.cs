/*
 * Checks that settings survive a round trip through JsonStore and that bad input reads as nothing.
 * A fully filled UserSettings is written to a per-test temp folder and read back, and a missing or
 * malformed file must read as null. Dispose removes the folder afterwards.
 */
using GARVAREN.Entity.Models;
using GARVAREN.Service.Helper;
using Newtonsoft.Json;
using Xunit;

namespace GARVAREN.Tests
{
    /// <summary>
    /// The settings screen's choices, written as Common.SaveSettings writes them and read back as
    /// Common.ReadUserLoginDetail / LoadUserSettings read them at the next start.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance keeps runs from sharing a settings file; the folder
        /// itself is not created here.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "garvaren-settings-" + Guid.NewGuid().ToString("N"));

        private string SettingsFile => Path.Combine(_folder, "UserSettings.json");

        public void Dispose()
        {
            // Directory.Delete throws when the folder is absent, which happens when a test ends
            // before anything was written.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void SavedSettingsAreReadBackAtTheNextStart()
        {
            var saved = new UserSettings
            {
                AutoConnect = true,
                SelectedAutoConnectOption = new AutoConnectOptionModel { Id = 3, Name = "Specific Location" },
                AutoConnectSelectedLocation = new LocationModel { Name = "London", CountrySlug = "gb", IsCity = true },
                IsAutomaticProtocol = false,
                SelectedProtocol = new ProtocolModel { Name = "TCP", ProtocolSlug = "tcp" },
                IsConnectToFallback = false,
                IsIksEnable = false,
                IsSplitEnable = true,
                SelectedApps = new List<ApplicationListModel> { new ApplicationListModel { Name = "Browser", Path = @"C:\Apps\browser.exe" } },
                ShowAlerts = false,
                IsLocalLanEnabled = true,
                IsShowPingValues = false,
                IsEnableNetworkAnalysis = true,
                IsShowMinimizeToTrayNotification = false
            };
            JsonStore.Write(SettingsFile, saved);

            // Comparing the serialized JSON checks every property by value, nested models and the
            // app list included, without relying on Equals.
            Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(JsonStore.Read<UserSettings>(SettingsFile)));
        }

        /// <summary>
        /// No settings file yet, or one that is not JSON: nothing is read, and Common takes new UserSettings (the defaults).
        /// </summary>
        [Fact]
        public void MissingOrBrokenSettingsReadAsNone()
        {
            // The folder does not exist yet, so Read must cope with a missing directory as well as
            // a missing file.
            Assert.Null(JsonStore.Read<UserSettings>(SettingsFile));
            Directory.CreateDirectory(_folder);
            // A truncated object cannot be deserialized; Read must return null rather than throw.
            File.WriteAllText(SettingsFile, "{ not json");
            Assert.Null(JsonStore.Read<UserSettings>(SettingsFile));
        }
    }
}
