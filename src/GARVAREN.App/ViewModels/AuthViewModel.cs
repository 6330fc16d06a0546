/*
 * Gives the authentication screen two button actions on top of the inherited authentication view
 * model: login calls the base AuthLogin, and account creation opens the pricing page in a browser
 * through a link built by Common.GenerateLink.
 */
using Caliburn.Micro;
using System.Windows;
using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.Core.Interfaces;
using GARVAREN.Entity;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    public class AuthViewModel : AuthenticationViewModel
    {
        #region Constructor

        /// <summary>
        /// Passes every dependency straight to the base constructor in the same order and adds no
        /// state of its own.
        /// </summary>
        public AuthViewModel(
            IEventAggregator events,
            IDialerToServerService dialerToServerService,
            IAtomService atomService,
            UpdateViewModel updateViewModel,
            BackgroundWorker backgroundWorker,
            ISettingsProvider settingsProvider,
            IMigrationService migrationService,
            IFactory authFactory)
            : base(events, dialerToServerService, atomService, updateViewModel, backgroundWorker, settingsProvider, migrationService, authFactory)
        {
        }

        #endregion

        public void LoginButton()
        {
            // Check button in authentication
            AuthLogin();
        }

        /// <summary>
        /// Create account
        /// </summary>
        public void CreateAccountButton()
        {
            BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.provider.example/pricing"), true);
        }
    }
}
