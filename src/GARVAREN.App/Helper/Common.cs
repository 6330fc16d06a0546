using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using GARVAREN.App.Extension;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Action = GARVAREN.Entity.Enums.Action;

namespace GARVAREN.Service.Helper
{
    /// <summary>
    /// State and helpers the screens share: the signed-in account and its flags, the session's flags, links, errors and
    /// version details. The settings, favourites and recents on disk are in Common.Settings.cs, the tray icon in Common.Tray.cs.
    /// </summary>
    public static partial class Common
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string SupportUrl = "https://www.provider.example/";

        #region Account

        /// <summary>
        /// The signed-in account's profile; it is kept with the user settings, so a restart can sign in again.
        /// </summary>
        public static LoginReply loginReply
        {
            get => UserSettings.loginReply;
            set => UserSettings.loginReply = value;
        }

        public static List<VpnUsername> VpnUsernames { get; set; }

        public static VpnUsername SelectedVpnUsername { get; set; }

        /// <summary>
        /// The VPN user name in use before a switch of account.
        /// </summary>
        public static string LastSelectionOfAccount { get; set; }

        public static bool SwitchAccountCancelled { get; set; }

        public static string UserEmail { get; set; }

        /// <summary>
        /// True when the account's profile says it has a paid subscription.
        /// </summary>
        public static bool HasSubscription => loginReply?.body?.HasSubscription == true;

        public static bool IsExpiredUser { get; set; }

        public static bool IsDisabledUser { get; set; }

        public static bool IsInActiveUser { get; set; }

        public static bool IsUnpaidUser { get; set; }

        /// <summary>
        /// The account is paid through GigaNews, which renews it.
        /// </summary>
        public static bool IsGigaNews { get; set; }

        public static string AccountExpiredMessage { get; set; } = Resources.AccountExpiredMessage;

        /// <summary>
        /// Makes <paramref name="user"/> the VPN user the tunnel signs in with.
        /// </summary>
        public static void SetDefaultUserValues(VpnUsername user)
        {
            if (user != null)
            {
                AtomModel.Username = user.username;
            }
        }

        /// <summary>
        /// The sign-in's client (the desktop app is a public client: no secret).
        /// </summary>
        public static string AuthorizeClientId => "garvaren-windows";

        public static string AuthorizeClientSecret => string.Empty;

        #endregion

        #region Session flags

        public static bool AppIsExiting { get; set; }

        public static bool IsFromLogout { get; set; }

        public static bool UserPressedLogout { get; set; }

        public static bool IsUserLoggedOut { get; set; }

        public static bool IsShowInitializingSdkLoader { get; set; } = true;

        public static bool IsSdkInitializationFailed { get; set; }

        public static bool KillMessageBoxIsBusy { get; set; }

        public static bool IsRunDedicatedIpFlow { get; set; }

        public static bool HasMigrationPerformedAndSucceeded { get; set; }

        public static bool IsInitiatedByUser { get; set; }

        /// <summary>
        /// The locations list reloads at its next showing.
        /// </summary>
        public static bool ReloadLocations { get; set; }

        public static bool HasCountriesLoaded { get; set; }

        /// <summary>
        /// The home screen looks up the fastest location at its next showing.
        /// </summary>
        public static bool LoadFastestServer { get; set; } = true;

        /// <summary>
        /// The settings tab to open at the settings screen's next showing; -1 keeps the current one.
        /// </summary>
        public static int SettingsTabIndex { get; set; } = -1;

        public static DedicatedIPModel DedicatedIp { get; set; }

        public static string ServerIp { get; set; }

        public static RatedType LocationRatedType { get; set; }

        /// <summary>
        /// The survey offered after a session; nothing sets one, so no survey is shown.
        /// </summary>
        public static string AppSurvey { get; set; }

        /// <summary>
        /// Locations asked for by links into the app, connected to after start.
        /// </summary>
        public static Queue<string> DeepLinksQueue { get; } = new Queue<string>();

        public static Dictionary<string, object> MixPanelPropertiesDictionary { get; set; }

        /// <summary>
        /// The last connection error, shown again when the home screen comes back; null when none.
        /// </summary>
        public static OnErrorMessage UtcError { get; set; }

        /// <summary>
        /// Which settings the app offers.
        /// </summary>
        public static AllowedSettingsModel AllowedSettings { get; } = new AllowedSettingsModel();

        /// <summary>
        /// True when the WebView2 runtime the add-on pages need is missing or broken.
        /// </summary>
        public static bool IsWebViewCorrupted
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        #endregion

        #region Language, version, start-up

        /// <summary>
        /// The culture of the app's texts, e.g. en-US.
        /// </summary>
        public static string AppLanguage { get; set; } = Settings.Default.AppLanguage;

        /// <summary>
        /// The language part of AppLanguage (en), as the localized content files are named.
        /// </summary>
        public static string AppLanguageLocale => (AppLanguage ?? "en").Split('-')[0].ToLowerInvariant();

        private static readonly FileVersionInfo VersionInfo = FileVersionInfo.GetVersionInfo(typeof(Common).Assembly.Location);

        public static string ProductVersion => VersionInfo.ProductVersion;

        public static string ProductFileVersion => VersionInfo.FileVersion;

        public static string ProductBuildVersion => VersionInfo.FileBuildPart.ToString();

        /// <summary>
        /// The build's configuration (release or debug), handed to the updater.
        /// </summary>
        public static string ReleaseTypeCode => typeof(Common).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration.ToLowerInvariant();

        public static string OSName =>
            Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string
            ?? Environment.OSVersion.VersionString;

        /// <summary>
        /// The updater that UpdateBox starts, beside the app.
        /// </summary>
        public static string AppUpdaterFullName => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GARVAREN.Updater.exe");

        /// <summary>
        /// The app's value name under the current user's Run key.
        /// </summary>
        public static string ExeName => typeof(Common).Assembly.GetName().Name;

        /// <summary>
        /// Starts the app when the user signs in to Windows (HKCU Run key), or stops doing so.
        /// </summary>
        public static void RunAtStartup(bool run)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (run)
                {
                    key.SetValue(ExeName, "\"" + typeof(Common).Assembly.Location + "\"");
                }
                else
                {
                    key.DeleteValue(ExeName, false);
                }
            }
        }

        #endregion

        #region Links and errors

        /// <summary>
        /// The url with the app's parameters (source, version, language) for a page opened in the browser.
        /// </summary>
        public static string GenerateLink(string url) =>
            AddQuery(url, "utm_source=windows_app", "app_version=" + ProductFileVersion, "lang=" + AppLanguageLocale);

        /// <summary>
        /// The FAQ url with the parameters of the page shown inside the app (platform, language).
        /// </summary>
        public static string GenerateFaqUrlAndAddParams(string url) =>
            AddQuery(url, "platform=windows", "embedded=true", "lang=" + AppLanguageLocale);

        private static string AddQuery(string url, params string[] parameters) =>
            url + (url.Contains("?") ? "&" : "?") + string.Join("&", parameters);

        public static string GetReferAFriendLink() => AtomModel.Profile?.body?.ReferralLink ?? loginReply?.body?.ReferralLink;

        /// <summary>
        /// Names of the content files the server serves in each language.
        /// </summary>
        public static class CachedFiles
        {
            /// <summary>
            /// The file of <paramref name="name"/> in the language <paramref name="locale"/>, e.g. dedicated-ip-addon-details-en.html.
            /// </summary>
            public static string GetLocalizedFilename(string name, string locale) => $"{name}-{locale}.html";
        }

        /// <summary>
        /// The text an error or notification carries for <paramref name="action"/>.
        /// </summary>
        public static string GetStringForActionEnum(Action action) => action.GetEnumDescription();

        /// <summary>
        /// What the app tells the user about a failed connection with the VPN SDK's error <paramref name="code"/>.
        /// </summary>
        public static GeneralError GetGeneralError(int code)
        {
            switch (code)
            {
                case 5004:
                case 5005:
                    return new GeneralError(code, Resources.TryAnotherLocation, Resources.TryAnotherLocationDesc, Action.Navigate, Resources.ChangeLocation);
                case 5003:
                    return new GeneralError(code, Resources.UnabletoConnectHeading, Resources.ProtocolNotAvailableMessage, Action.Protocol, Resources.ChangeVPNProtocol);
                case 5006:
                    return new GeneralError(code, Resources.UnabletoConnectHeading, Resources.ProtocolNotAvailableMessage, Action.TryTobeThere, Resources.ChangeVPNProtocol);
                default:
                    return new GeneralError(code, Resources.UnabletoConnectHeading, Resources.GeneralErrorMessage, Action.TryTobeThere, Resources.ContactSupport)
                    {
                        Url = GenerateLink(SupportUrl)
                    };
            }
        }

        /// <summary>
        /// The banner for a call to the provider's server that failed.
        /// </summary>
        public static OnErrorMessage ErrorMessageForAPIFailure() => new OnErrorMessage
        {
            IsError = true,
            Heading = Resources.MessageBoxSorryCaption,
            Message = Resources.NetworkError,
            BackgroundColor = "#FFD5D5",
            ShowCloseButton = true
        };

        /// <summary>
        /// An error of the connection as the dashboard's banner shows it.
        /// </summary>
        public class GeneralError
        {
            public GeneralError(int code, string title, string message, Action action, string cta)
            {
                Code = code;
                Title = title;
                Message = message;
                Action = GetStringForActionEnum(action);
                Cta = cta;
            }

            public int Code { get; set; }

            public string Title { get; set; }

            /// <summary>
            /// Ends with ":" where the error code follows.
            /// </summary>
            public string Message { get; set; }

            public string Action { get; set; }

            /// <summary>
            /// The button's text.
            /// </summary>
            public string Cta { get; set; }

            public string Url { get; set; }
        }

        #endregion

        #region Connection over connection

        /// <summary>
        /// Asked before connecting while a connection is up or being made: true when the new connection should replace it.
        /// Refused while connecting; nothing to do when already connected there (unless the protocol changes); otherwise the user confirms.
        /// </summary>
        public static bool ShouldStartCOC(string locationName, ConnectingFrom connectingFrom, SelectedInterfaceScreen interfaceScreen,
            ConnectedTo connectedTo, bool isProtocolChange = false)
        {
            if (AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, MessageBoxButton.OK,
                    Resources.GARVARENAlert, false, Resources.OK, "");
                return false;
            }
            if (isProtocolChange)
            {
                return true;
            }
            var current = connectingFrom == ConnectingFrom.City ? AtomModel.LastConnectedCityName : AtomModel.LastConnectedCountryName;
            if (string.Equals(current, locationName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return MessageBoxExtended.Show(Resources.ConnectionOverConnectionMessage.Replace("$$", locationName), Resources.MessageBoxConnectionCaption,
                MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.Proceed, Resources.Cancel) == MessageBoxResult.OK;
        }

        #endregion
    }
}
