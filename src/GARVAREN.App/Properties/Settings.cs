/*
 * Holds the app's per-user options as typed properties over ApplicationSettingsBase. Each getter
 * and setter goes through the base indexer under the property's own name. The attribute marks each
 * property as user-scoped and gives its default as text, which is converted to the property's type
 * when no stored value exists. Changes stay in memory until Save is called on the instance.
 */
using System.Configuration;

namespace GARVAREN.App.Properties
{
    /// <summary>
    /// The app's user-scoped settings, kept in the user's application data between runs.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// SettingsBase.Synchronized marks this instance as thread-safe and returns it, so the cast
        /// gives back the Settings just built; every caller shares this one object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string AllCountries { get => (string)this[nameof(AllCountries)]; set => this[nameof(AllCountries)] = value; }

        /// <summary>
        /// The default text "False" is converted to a bool when no stored value exists, which the
        /// getter's bool cast depends on.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsConnected { get => (bool)this[nameof(IsConnected)]; set => this[nameof(IsConnected)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoggedIn { get => (bool)this[nameof(IsLoggedIn)]; set => this[nameof(IsLoggedIn)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoggedInWithAuth { get => (bool)this[nameof(IsLoggedInWithAuth)]; set => this[nameof(IsLoggedInWithAuth)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RememberMe { get => (bool)this[nameof(RememberMe)]; set => this[nameof(RememberMe)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Username { get => (string)this[nameof(Username)]; set => this[nameof(Username)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Password { get => (string)this[nameof(Password)]; set => this[nameof(Password)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LoginMethod { get => (string)this[nameof(LoginMethod)]; set => this[nameof(LoginMethod)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AuthenticationJson { get => (string)this[nameof(AuthenticationJson)]; set => this[nameof(AuthenticationJson)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsUserloginWithAuthAfterUpdate { get => (bool)this[nameof(IsUserloginWithAuthAfterUpdate)]; set => this[nameof(IsUserloginWithAuthAfterUpdate)] = value; }

        /// <summary>
        /// The default is a culture name kept as a plain string; nothing in this class checks that
        /// a stored value is one.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("en-US")]
        public string AppLanguage { get => (string)this[nameof(AppLanguage)]; set => this[nameof(AppLanguage)] = value; }

        /// <summary>
        /// UpdateViewModel copies this into AtomModel.IsAutoUpdateEnabled only when it finds a
        /// newer version.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoUpdate { get => (bool)this[nameof(AutoUpdate)]; set => this[nameof(AutoUpdate)] = value; }

        /// <summary>
        /// True until the settings of an earlier version have been carried over (a new version starts with the default).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }
    }
}
