using System;
using System.Windows;
using GARVAREN.App.Properties;
using GARVAREN.Service.Helper;

namespace GARVAREN.App
{
    /// <summary>
    /// The application: starts the bootstrapper and hands on the sign-in code that the browser brings back.
    /// </summary>
    public partial class App : Application
    {
        public const string AppName = "GARVAREN";

        /// <summary>
        /// The folder name under the user's local application data.
        /// </summary>
        public const string OrganizationName = "GARVAREN";

        /// <summary>
        /// Raised on the UI thread with the code of a browser sign-in.
        /// </summary>
        public static event Action<string> OnNewAuthCodeRecieved;

        public App()
        {
            AuthTokenHelper.AuthCodeReceived += code => OnNewAuthCodeRecieved?.Invoke(code);
            new AppBootstrapper();
        }

        /// <summary>
        /// True until the settings of the previously installed version have been carried over.
        /// </summary>
        public static bool UpgradeSettings
        {
            get => Settings.Default.UpgradeRequired;
            set => Settings.Default.UpgradeRequired = value;
        }
    }
}
