/*
 * Exposes the sign-in details as pass-throughs to Settings.Default, so every instance reads and
 * writes the same values.
 */
using GARVAREN.Core.Interfaces;
using GARVAREN.App.Properties;

namespace GARVAREN.App.Helper
{
    /// <summary>
    /// The sign-in details, kept in the app's user settings (Properties.Settings).
    /// </summary>
    public class SettingsProvider : ISettingsProvider
    {
        public string Username
        {
            get => Settings.Default.Username;
            set => Settings.Default.Username = value;
        }

        public string Password
        {
            get => Settings.Default.Password;
            set => Settings.Default.Password = value;
        }

        public string LoginMethod
        {
            get => Settings.Default.LoginMethod;
            set => Settings.Default.LoginMethod = value;
        }

        public string AuthenticationJson
        {
            get => Settings.Default.AuthenticationJson;
            set => Settings.Default.AuthenticationJson = value;
        }

        public bool IsUserloginWithAuthAfterUpdate
        {
            get => Settings.Default.IsUserloginWithAuthAfterUpdate;
            set => Settings.Default.IsUserloginWithAuthAfterUpdate = value;
        }

        /// <summary>
        /// The setters only change values in memory and reach disk only when this is called. A
        /// change not followed by SaveSettings is lost when the app exits.
        /// </summary>
        public void SaveSettings()
        {
            Settings.Default.Save();
        }
    }
}
