using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// The main window: shows the sign-in screen, the code screen or the dashboard, dims behind dialogs,
    /// and ends (or restarts) the app.
    /// </summary>
    public class ShellViewModel : Conductor<object>,
        IHandle<OnLoginAttemptMessage>, IHandle<OnLogoutAttemptMessage>, IHandle<OnViewAuthenticationCodeScreenRequest>,
        IHandle<OnViewActivateLoginScreenOnCancelRequest>, IHandle<OnShowOverlay>, IHandle<OnAppExitRequest>
    {
        private readonly AuthViewModel _authViewModel;
        private bool _showOverlay;

        public ShellViewModel(IEventAggregator events, AuthViewModel authViewModel)
        {
            _authViewModel = authViewModel;
            DisplayName = App.AppName;
            events.Subscribe(this);
        }

        /// <summary>
        /// True while a dialog is open over the window.
        /// </summary>
        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set
            {
                _showOverlay = value;
                NotifyOfPropertyChange(() => ShowOverlay);
            }
        }

        protected override void OnInitialize()
        {
            ActivateItem(_authViewModel);
        }

        public void Handle(OnLoginAttemptMessage message)
        {
            if (message.IsLoginSuccessful)
            {
                ActivateItem(IoC.Get<DashboardViewModel>());
            }
            else if (message.ShowLogin)
            {
                ActivateItem(_authViewModel);
            }
        }

        /// <summary>
        /// IsLogoutUser: forgets the tokens and signs out as the dashboard's troubleshooting panel does (back to sign-in).
        /// ClearTrayIcon: after the disconnect that followed a log out, takes the connect and recent items off the tray menu.
        /// </summary>
        public void Handle(OnLogoutAttemptMessage message)
        {
            if (message.IsLogoutUser)
            {
                Common.IsUserLoggedOut = true;
                AuthTokenHelper.Logout();
                IoC.Get<DashboardViewModel>().LogoutUtc();
            }
            if (message.ClearTrayIcon)
            {
                Common.RemoveMenuItem(Resources.ContextMenuItemConnect);
                Common.RemoveRecentsFromTrayOnLogout();
            }
        }

        public void Handle(OnViewAuthenticationCodeScreenRequest message)
        {
            ActivateItem(IoC.Get<AuthenticationCodeViewModel>());
        }

        public void Handle(OnViewActivateLoginScreenOnCancelRequest message)
        {
            ActivateItem(_authViewModel);
        }

        public void Handle(OnShowOverlay message)
        {
            ShowOverlay = message.ShowOverlayScreen;
        }

        public void Handle(OnAppExitRequest message)
        {
            Common.AppIsExiting = true;
            if (message.ShouldRelaunch)
            {
                Process.Start(Assembly.GetEntryAssembly().Location);
            }
            Application.Current.Shutdown();
        }
    }
}
