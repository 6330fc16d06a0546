/*
 * Sets up the Caliburn.Micro container and starts the app. Initialize in the constructor has the
 * framework call Configure, and from then on every resolution goes through GetInstance to the same
 * container. Start-up then shows the shell. Singletons are built on first request and shared after
 * that, while PerRequest view models are built anew each time they are asked for.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using GARVAREN.App.Helper;
using GARVAREN.App.ViewModels;
using GARVAREN.Core.Interfaces;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using GARVAREN.Service.Services;

namespace GARVAREN.App
{
    /// <summary>
    /// Registers the services and view models that the constructors ask for, and opens the shell.
    /// One instance each where the screens share state or subscribe to messages (the dashboard holds
    /// both injected and IoC instances of its screens); a new one for each dialog.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer _container = new SimpleContainer();

        public AppBootstrapper()
        {
            // Must run in the constructor, because it calls Configure before any view model is
            // asked for.
            Initialize();
        }

        protected override void Configure()
        {
            // Registering the container as its own instance means constructors that take a
            // SimpleContainer receive this one. Registrations are lazy, so their order doesn't
            // matter.
            _container.Instance(_container)
                .Singleton<IWindowManager, WindowManager>()
                .Singleton<IEventAggregator, EventAggregator>()
                .Singleton<IAtomService, AtomService>()
                .Singleton<IDialerToServerService, DialerToServerService>()
                .Singleton<IMigrationService, MigrationService>()
                .Singleton<IPortForwardingDetailsService, PortForwardingDetailsService>()
                .Singleton<IDashboardNotificationsService, DashboardNotificationsService>()
                .Singleton<ICachingService, CachingService>()
                .Singleton<ISettingsProvider, SettingsProvider>()
                .Singleton<ICommonProperties, CommonProperties>()
                .Singleton<IFactory, Factory>()
                .Singleton<ILogger, Logger>()
                .Singleton<IBrowserLauncher, BrowserLauncher>()
                .Singleton<IMessageBoxViewer, MessageBoxViewer>()
                .Singleton<BackgroundWorker>()
                .Singleton<UpdateViewModel>()
                .Singleton<ShellViewModel>()
                .Singleton<AuthViewModel>()
                .Singleton<DashboardViewModel>()
                .Singleton<QuickConnectViewModel>()
                .Singleton<CountriesConnectViewModel>()
                .Singleton<ConnectionStatusViewModel>()
                .Singleton<SettingsViewModel>()
                .Singleton<ProfileViewModel>()
                .Singleton<DevicesViewModel>()
                .Singleton<SupportViewModel>()
                .Singleton<ReferAFriendViewModel>()
                .PerRequest<AuthenticationCodeViewModel>()
                .PerRequest<SwitchAccountViewModel>()
                .PerRequest<GetDedicatedAddOnViewModel>()
                .PerRequest<PasswordManagerAddOnViewModel>()
                .PerRequest<SpecificLocationViewModel>()
                .PerRequest<SplitAppsListViewModel>();
        }

        /// <summary>
        /// Caliburn calls this for each service it resolves, the root view model included. The key
        /// is null for lookups by type.
        /// </summary>
        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Resolves ShellViewModel through GetInstance, so the singleton registered above
            // becomes the main window's view model.
            DisplayRootViewFor<ShellViewModel>();
        }

        /// <summary>
        /// Takes the tray icon away with the app.
        /// </summary>
        protected override void OnExit(object sender, EventArgs e)
        {
            Common.NotifyIcon.Dispose();
        }
    }
}
