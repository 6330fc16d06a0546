/*
 * Hosts the main signed-in window as a Caliburn conductor. MainItems holds the tab view models:
 * quick connect at index 0, countries at 1 and settings further on. OptionItems holds settings,
 * and the active item changes on menu clicks and on NavigateToRequest messages from the event
 * aggregator. The class also drives the top error banner and the troubleshooting overlay:
 * OnErrorMessage fills the banner fields, and setting IsShowUTC to true runs TroubleShoot, which
 * refreshes the profile and raises one status flag that UtcTitle, UtcDesc, PrimaryCtaText and
 * PrimaryCTA all read in the same priority order. After SDK initialization it wires the tray's
 * recent-location items, and it runs auto-connect on a background task, sharing most state with
 * other view models through the static Common and AtomModel classes.
 */
using Caliburn.Micro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Forms.MenuItem;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using GARVAREN.Descifrar;
using GARVAREN.Core.Interfaces;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.App.Models;
using MahApps.Metro.Controls;
using GARVAREN.App.Helper;
using GARVAREN.App.Interface;
using System.Dynamic;
using Screen = Caliburn.Micro.Screen;
using System.Web;
using GARVAREN.App.UserControls;
using GARVAREN.App.Properties;
using GARVAREN.Entity.Enums;
using GARVAREN.App.Extension;
using Newtonsoft.Json;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Conductor that keeps one tab active at a time and handles every aggregator message listed
    /// here. The constructor subscribes it, so handlers run as soon as the instance is built.
    /// </summary>
    public class DashboardViewModel : Caliburn.Micro.Conductor<object>.Collection.OneActive,
        IHandle<OnLoginAttemptMessage>, IHandle<OnErrorMessage>, IHandle<OnShowLoader>,
        IHandle<OnShowSwitchAccountLoader>, IHandle<OnShowFetchingUserNamesLoader>,
        IHandle<OnShowInitializingSdkLoader>, IHandle<NavigateToRequest>,
        IHandle<ConnectionRequest>, IHandle<OnUserSwitchedRequest>, IHandle<OnAutoConnecAfterAppLaunch>
    {
        private IAtomService _atomService;
        private IDialerToServerService _dialerToServerService;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Injected countries view model; the deep-link and auto-connect paths connect through this
        /// field, while Home and the views use the CountriesConnectViewModel property, which the
        /// constructor resolves from the container instead.
        /// </summary>
        private CountriesConnectViewModel _countriesConnectViewModel;
        public CountriesConnectViewModel CountriesConnectViewModel { get; set; }
        public QuickConnectViewModel QuickConnectViewModel { get; }
        private SettingsViewModel _settingsViewModel;
        /// <summary>
        /// Second aggregator reference; most navigation and overlay publishing goes through this
        /// one, while subscription and login/error publishing use _eventAggregator.
        /// </summary>
        private IEventAggregator _events;
        /// <summary>
        /// Set in OnActivate to the most recently activated dashboard; Handle(ConnectionRequest)
        /// ignores the request on every other instance, so only one dashboard connects when several
        /// are subscribed.
        /// </summary>
        private static DashboardViewModel _lastDashboardViewModelInstance = null;
        private ICommonProperties _commonProperties;
        /// <summary>
        /// Index into MainItems of the selected tab; 0 is the quick connect tab and drives whether
        /// the menu button or the back button is shown.
        /// </summary>
        private int _customSelectedItemIndex;
        /// <summary>
        /// Starts at -1 so that no option item is selected until navigation picks one.
        /// </summary>
        private int _customSelectedOptionsItemIndex = -1;
        private bool _isError;
        private bool _OnFav;
        private bool _ShowSwitchAccountLoader;
        private bool _ShowFetchingUserNamesLoader;
        /// <summary>
        /// Starts true so the initializing loader is visible until HandleAtomSDKInitialization
        /// clears it.
        /// </summary>
        private bool _ShowInitializingSdkLoader = true;
        private bool _ShowLoaderForAtomInstallation;
        private bool _ShowOverlay;
        private string _backgroundColor;
        private bool _showCloseButton;
        private string _message;
        private string _heading;
        private string _actionButtonText;
        private string _actionButtonUrl;

        private string _action;
        private int _code;
        /// <summary>
        /// Starts true; HandleAtomSDKInitialization switches the overlay to the dependency-missing
        /// buttons when SDK initialization failed.
        /// </summary>
        private bool _isShowUtcButtons = true;
        private bool _isShowDependenciesMissingButtons = false;
        private bool _isMenuOpen;
        private bool _IsLoading;
        private bool isShowUTC;
        /// <summary>
        /// Starts as the product version taken from Common when the view model is created.
        /// </summary>
        private string _version = Common.ProductVersion;
        private bool _IsShowSupport;
        private bool _IsInvalidCreds;
        private bool _IsAtomDependenciesMissing;
        private bool _IsExpired;
        private bool _IsDisabled;
        private bool _IsInactive;
        private bool _IsTryLocation;
        private bool _IsTryProtocol;
        private bool _IsRetryAble;
        private bool _IsTryAgain;
        private bool _IsContactSupport;
        /// <summary>
        /// Backs IsContactSupport5059, which TroubleShoot raises only when the banner's Code is
        /// 5059.
        /// </summary>
        private bool _IsContactSupportFor5059;
        /// <summary>
        /// Default overlay heading; HandleAtomSDKInitialization replaces it with the application
        /// error heading when initialization fails.
        /// </summary>
        private string _TroubleshootTitle = Resources.UnabletoConnectHeading;

        public DashboardViewModel(QuickConnectViewModel quickConnectViewModel,
            CountriesConnectViewModel countriesConnectViewModel, SettingsViewModel settingsViewModel,
            IEventAggregator eventAggregator, IDialerToServerService dialerToServerService,
            IAtomService atomService, IEventAggregator events, ISettingsProvider settings, ICommonProperties commonProperties)
        {
            _atomService = atomService;
            _eventAggregator = eventAggregator;
            _dialerToServerService = dialerToServerService;
            _countriesConnectViewModel = countriesConnectViewModel;
            QuickConnectViewModel = quickConnectViewModel;
            _settingsViewModel = settingsViewModel;
            _events = events;
            Settings = settings;
            _commonProperties = commonProperties;
            // Subscribes before anything else so that messages published during construction or
            // view loading reach this instance.
            _eventAggregator.Subscribe(this);
            // Overwrites the property with a container-resolved instance rather than the injected
            // parameter; the two may be different objects depending on how the container registers
            // the type.
            CountriesConnectViewModel = IoC.Get<CountriesConnectViewModel>();

            // The order here is relied on elsewhere: Home, TryLocation and RedirectToLocation use
            // fixed indices 0 and 1, and GetSettingsTabIndex looks up the SettingsViewModel entry,
            // so reordering or removing entries changes those paths.
            var dashboardViewModels = new BindableCollection<object>
            {
                QuickConnectViewModel,
                CountriesConnectViewModel,
                IoC.Get<ProfileViewModel>(),
                IoC.Get<DevicesViewModel>(),
                IoC.Get<SupportViewModel>(),
                IoC.Get<SettingsViewModel>(),
                IoC.Get<ReferAFriendViewModel>(),
                IoC.Get<PasswordManagerAddOnViewModel>(),
            };
            MainItems = dashboardViewModels;
            // OptionItems holds only settings, so Handle(NavigateToRequest) resolves a settings
            // request through this list and can set its sub-tab there.
            OptionItems = new BindableCollection<object> { IoC.Get<SettingsViewModel>() };

            // If the SDK is up and already connected when the dashboard is built, quick connect
            // refreshes the location it is connected to.
            if (AtomModel.ISSDKInitialized && AtomModel.IsConnected)
            {
                QuickConnectViewModel quickconnect = IoC.Get<QuickConnectViewModel>();
                quickconnect.GetConnectedLocation();
            }

            // Auto-connect runs only on a fresh launch: not right after a logout, with the setting
            // on, disconnected and with the SDK ready. The returned task is not awaited, so the
            // constructor finishes while loading continues on a background task.
            if (!Common.IsFromLogout && Common.UserSettings.AutoConnect && !AtomModel.IsConnected &&
                AtomModel.ISSDKInitialized)
            {
                AutoConnectAfterLaunch();
            }
        }

        /// <summary>
        /// Setting the index also refreshes IsShowMenuButton and IsShowBackButton, which are
        /// computed from it.
        /// </summary>
        public int CustomSelectedItemIndex
        {
            get => _customSelectedItemIndex;
            set
            {
                _customSelectedItemIndex = value;

                NotifyOfPropertyChange(() => CustomSelectedItemIndex);
                NotifyOfPropertyChange(() => IsShowMenuButton);
                NotifyOfPropertyChange(() => IsShowBackButton);
            }
        }

        public int CustomSelectedOptionsItemIndex
        {
            get => _customSelectedOptionsItemIndex;
            set
            {
                _customSelectedOptionsItemIndex = value;
                NotifyOfPropertyChange(() => CustomSelectedOptionsItemIndex);
            }
        }

        /// <summary>
        /// Menu click handler. The clicked item is cast straight to ConnectionStatus, so a click on
        /// any other item type throws here.
        /// </summary>
        public async Task Change(ItemClickEventArgs eventArgs)
        {
            var clickedItem = eventArgs.ClickedItem;
            var status = (ConnectionStatus)clickedItem;

            // Intercepts leaving the settings tab (except for the support entry) while split
            // tunneling is on and no application is selected. The null-conditional plus ?? false
            // makes a null app list count as not empty, so the prompt is skipped in that case.
            if (AtomModel.ActiveTab == TabScreen.GARVARENSetting && status.DisplayName != "ic_menu_support" && AtomModel.IsSplitEnable && (!AtomModel.SelectedAppsForSplit?.Any() ?? false))
            {

                // Settings is re-shown on its split tab before the prompt, so the user sees the
                // split list behind the dialog.
                RedirectToSplit();

                MessageBoxResult user = MessageBoxExtended.Show("You’ve enabled Split Tunneling, but haven’t added any application(s) to route through the VPN tunnel. To enhance your experience, would you like to add applications now?", Resources.Caution, MessageBoxButton.OKCancel, "", false, "Disable", "Add application(s)");

                // Cancel hands off to the settings view model's ModifyApp and stays on settings;
                // any other result resets the settings and option indices and moves to the clicked
                // tab.
                if (user == MessageBoxResult.Cancel)
                {
                    IoC.Get<SettingsViewModel>().ModifyApp();
                    return;
                }
                else
                {
                    Common.SettingsTabIndex = 0;
                    CustomSelectedOptionsItemIndex = 0;

                    CustomSelectedItemIndex = MainItems.IndexOf(clickedItem);
                    ActivateItem(eventArgs.ClickedItem);
                    return;
                }
            }

            if (clickedItem is ConnectionStatus item && item.DisplayName == "ic_menu_location")
            {
                // Opening the locations tab while a connection is in progress sets ReloadLocations
                // in Common so the list reloads.
                if (AtomModel.IsConnecting)
                {
                    Common.ReloadLocations = true;
                }
            }

            // The password manager entry opens a modal dialog instead of becoming the active tab;
            // every other item is activated in place.
            if (clickedItem is ConnectionStatus menuItem && menuItem.DisplayName == "ic_password_manager")
            {
                ShowGetPwmScreen();
            }
            else
            {
                ActivateItem(eventArgs.ClickedItem);
            }
        }

        /// <summary>
        /// Shows one of two expired-account messages through QuickConnectViewModel, chosen by a
        /// flag in Common, on the UI dispatcher; a Secondary response publishes a request to open
        /// the switch-account flow.
        /// </summary>
        private async void ExecuteExpiredUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                MessageBoxResponse user = MessageBoxResponse.Primary;
                if (Common.IsGigaNews)
                {
                    user = QuickConnectViewModel.ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                }
                else
                {
                    user = QuickConnectViewModel.ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                }


                if (user == MessageBoxResponse.Secondary)
                {
                    await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                }
            });
        }
        /// <summary>
        /// Shows the disabled-account dialog on the UI dispatcher and opens the support page in the
        /// browser when the dialog returns OK.
        /// </summary>
        private async void ExecuteDisableUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                MessageBoxResult result = MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.ChatNow, Resources.NotNow);
                if (result == MessageBoxResult.OK)
                {
                    BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
                }
            });
        }


        /// <summary>
        /// Shows the inactive-account dialog with a single OK button and opens the support page in
        /// the browser when it returns OK.
        /// </summary>
        private async void ExecuteInactiveUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                MessageBoxResult result = MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK);
                if (result == MessageBoxResult.OK)
                {
                    BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
                }
            });
        }

        /// <summary>
        /// Opens the password manager view model as a modal dialog while an overlay covers the
        /// dashboard. The overlay is turned on before ShowDialog and off after it, so it stays up
        /// exactly while the dialog is open.
        /// </summary>
        private void ShowGetPwmScreen()
        {
            PasswordManagerAddOnViewModel vm = IoC.Get<PasswordManagerAddOnViewModel>();

            _events.PublishOnUIThreadAsync(new OnShowOverlay()
            {
                ShowOverlayScreen = true
            });

            WindowManager manager = new WindowManager();
            // Min and max sizes are equal, so the dialog is fixed at 550 by 565 and cannot be
            // resized.
            dynamic settings = new ExpandoObject();
            settings.ShowInTaskbar = false;
            settings.WindowStyle = WindowStyle.None;
            settings.Title = App.AppName;
            settings.MaxWidth = 550;
            settings.MaxHeight = 565;
            settings.MinWidth = 550;
            settings.MinHeight = 565;

            // ShowDialog blocks until the dialog closes, so the steps below run only after the
            // user leaves it.
            manager.ShowDialog(vm, settings: settings);
            // Returns to the previously active tab from a background task; RedirectToLastActiveTab
            // publishes with PublishOnUIThread, so the navigation itself is marshalled back to the
            // UI thread.
            Task.Run(async () => { RedirectToLastActiveTab(); });

            _events.PublishOnUIThreadAsync(new OnShowOverlay()
            {
                ShowOverlayScreen = false
            });
        }

        /// <summary>
        /// Maps AtomModel.ActiveTab to a view model type and publishes a NavigateToRequest, which
        /// this class's own handler turns into a tab change. A tab value not listed here publishes
        /// nothing and the current tab stays.
        /// </summary>
        private void RedirectToLastActiveTab()
        {
            if (AtomModel.ActiveTab == TabScreen.Home)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(QuickConnectViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.GARVARENSmartConnect)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(CountriesConnectViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.Support)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(SupportViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.ReferAFriend)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(ReferAFriendViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.Profile)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(ProfileViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.GARVARENSetting)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(SettingsViewModel)
                });
            }
            else if (AtomModel.ActiveTab == TabScreen.DedicatedIPLocations)
            {
                _events?.PublishOnUIThread(new NavigateToRequest()
                {
                    ViewModelType = typeof(DevicesViewModel)
                });
            }
        }

        /// <summary>
        /// Option list bound by the view; it holds only the settings view model.
        /// </summary>
        public IObservableCollection<object> OptionItems { get; private set; }
        /// <summary>
        /// Tab list bound by the view; the constructor fills it and the index-based navigation
        /// below depends on its order.
        /// </summary>
        public IObservableCollection<object> MainItems { get; private set; }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }
        public bool OnFav
        {
            get { return _OnFav; }
            set
            {
                _OnFav = value;
                NotifyOfPropertyChange(() => OnFav);
            }
        }

        public bool ShowSwitchAccountLoader
        {
            get { return _ShowSwitchAccountLoader; }
            set
            {
                _ShowSwitchAccountLoader = value;
                NotifyOfPropertyChange(() => ShowSwitchAccountLoader);
            }
        }
        public bool ShowFetchingUserNamesLoader
        {
            get { return _ShowFetchingUserNamesLoader; }
            set
            {
                _ShowFetchingUserNamesLoader = value;
                NotifyOfPropertyChange(() => ShowFetchingUserNamesLoader);
            }
        }
        public bool ShowInitializingSdkLoader
        {
            get { return _ShowInitializingSdkLoader; }
            set
            {
                _ShowInitializingSdkLoader = value;
                NotifyOfPropertyChange(() => ShowInitializingSdkLoader);
            }
        }
          public bool ShowLoaderForAtomInstallation
        {
            get { return _ShowLoaderForAtomInstallation; }
            set
            {
                _ShowLoaderForAtomInstallation = value;
                NotifyOfPropertyChange(() => ShowLoaderForAtomInstallation);
            }
        }

        public bool ShowOverlay
        {
            get { return _ShowOverlay; }
            set
            {
                _ShowOverlay = value;
                NotifyOfPropertyChange(() => ShowOverlay);
            }
        }

        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                NotifyOfPropertyChange(() => BackgroundColor);
            }
        }

        public bool ShowCloseButton
        {
            get { return _showCloseButton; }
            set
            {
                _showCloseButton = value;
                NotifyOfPropertyChange(() => ShowCloseButton);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public string Heading
        {
            get { return _heading; }
            set
            {
                _heading = value;
                NotifyOfPropertyChange(() => Heading);
            }
        }

        public string ActionButtonText
        {
            get { return _actionButtonText; }
            set
            {
                _actionButtonText = value;
                NotifyOfPropertyChange(() => ActionButtonText);
            }
        }

        public string ActionButtonUrl
        {
            get { return _actionButtonUrl; }
            set
            {
                _actionButtonUrl = value;
                NotifyOfPropertyChange(() => ActionButtonUrl);
            }
        }
        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                NotifyOfPropertyChange(() => Action);
            }
        }
        public int Code
        {
            get { return _code; }
            set
            {
                _code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        public bool IsShowUtcButtons
        {
            get { return _isShowUtcButtons; }
            set
            {
                _isShowUtcButtons = value;
                NotifyOfPropertyChange(() => IsShowUtcButtons);
            }
        }
        public bool IsShowDependenciesMissingButtons
        {
            get { return _isShowDependenciesMissingButtons; }
            set
            {
                _isShowDependenciesMissingButtons = value;
                NotifyOfPropertyChange(() => IsShowDependenciesMissingButtons);
            }
        }

        public bool IsMenuOpen
        {
            get { return _isMenuOpen; }
            set
            {
                _isMenuOpen = value;
                // Opening or closing the menu also changes which of the menu and back buttons is
                // visible, so both are notified.
                NotifyOfPropertyChange(() => IsMenuOpen);
                NotifyOfPropertyChange(() => IsShowMenuButton);
                NotifyOfPropertyChange(() => IsShowBackButton);
            }
        }

        /// <summary>
        /// Shown only on the first tab with the menu closed; for example, index 0 with the menu
        /// closed gives true, and index 3 gives false.
        /// </summary>
        public bool IsShowMenuButton
        {
            get
            {
                return CustomSelectedItemIndex == 0 && !IsMenuOpen;
            }
        }
        /// <summary>
        /// Mirror of IsShowMenuButton: any tab other than the first with the menu closed shows
        /// back; with the menu open neither button is shown.
        /// </summary>
        public bool IsShowBackButton
        {
            get
            {
                return CustomSelectedItemIndex != 0 && !IsMenuOpen;
            }
        }
        public void OpenButton()
        {
            IsMenuOpen = true;
        }

        public void CloseButton()
        {
            IsMenuOpen = false;
        }

        /// <summary>
        /// Records this instance as the current dashboard so that only it answers
        /// ConnectionRequest.
        /// </summary>
        protected override void OnActivate()
        {
            _lastDashboardViewModelInstance = this;
        }

        /// <summary>
        /// Runs once the view exists: publishes a centred login message, selects and activates the
        /// first tab, finishes SDK handling if it is already done, then shows the grace-period
        /// prompt. Any exception is swallowed so a failure here does not surface from this async
        /// void method.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);

                await _eventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { IsCenter = true });

                var connectionStatusViewModel = IoC.Get<ConnectionStatusViewModel>();

                CustomSelectedItemIndex = 0;
                // Uses MainItems[0] directly, so the quick connect tab must stay first.
                ActivateItem(MainItems[0]);

                // If the initializing loader flag is already off, initialization finished before
                // the view loaded and its result is applied now; otherwise
                // Handle(OnShowInitializingSdkLoader) applies it when the message arrives.
                if (!Common.IsShowInitializingSdkLoader)
                {
                    HandleAtomSDKInitialization();
                }
                // A missing profile or body counts as no grace period.
                if (AtomModel.Profile?.body?.GracePeriod ?? false)
                {
                    try
                    {
                        MessageBoxResult bdata = MessageBoxExtended.Show(Resources.GracePeriodPopupDescription, Resources.GracePeriodPopupTitle, MessageBoxButton.YesNo, Resources.GARVARENAlert, true, Resources.GracePeriodPrimaryButton, Resources.GracePeriodSecondaryButton);
                        // Either OK or Yes counts as acceptance; the browser opens only if the app
                        // is not exiting, and which page opens depends on a flag in Common.
                        if (bdata == MessageBoxResult.OK || bdata == MessageBoxResult.Yes)
                        {
                            if (!Common.AppIsExiting)
                            {
                                if (Common.IsGigaNews)
                                {
                                    BrowserHelper.OpenBrowser("", "https://giganews.com/", true);
                                }
                                else
                                {
                                    BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.google.com/"), true);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Action button of the top banner; it dispatches on the Action string copied from the last
        /// OnErrorMessage. With no action it opens ActionButtonUrl; an action that matches none of
        /// the branches does nothing.
        /// </summary>
        public async void actioncta()
        {
            try
            {
                if (string.IsNullOrEmpty(Action))
                {
                    BrowserHelper.OpenBrowser("", ActionButtonUrl, true);
                }
                else
                {
                    if (Action == NonTroubleshootAction.UpgradeNow.ToString())
                    {
                        BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.vpnprovider.example/pricing"), true);
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.TryTobeThere))
                    {
                        // Setting IsShowUTC to true starts TroubleShoot through the property
                        // setter, and the tray items are disabled while the overlay is up.
                        IsShowUTC = true;
                        Common.DisableTrayItems();
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.View))
                    {
                        BrowserHelper.OpenBrowser("", ActionButtonUrl, true);

                        // After opening the page, the banner and the stored UTC error in Common
                        // are both cleared.
                        IsError = false;
                        Common.UtcError = null;
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.NavigateToZwift))
                    {
                        _events?.PublishOnUIThread(new OnNavigateToUrl { UrlName = "urlmemberarea" });
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.Navigate))
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest
                        {
                            ViewModelType = typeof(CountriesConnectViewModel)
                        });
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.Protocol))
                    {
                        RedirectToProtocol();
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.Logout))
                    {
                        _events?.PublishOnUIThread(new OnLogoutAttemptMessage() { IsLogoutUser = true });
                    }
                    else if (Action == Common.GetStringForActionEnum(GARVAREN.Entity.Enums.Action.Install))
                    {
                    await  InstallApp();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure hides the installation loader so it cannot stay on screen.
                ShowLoaderForAtomInstallation = false;
                return;
            }
        }

        /// <summary>
        /// Close button of the banner: records the manual close in AtomModel and publishes an error
        /// message with IsError false, which this class's own handler copies into the banner
        /// properties to hide it.
        /// </summary>
        public async void closetopbanner()
        {

            try
            {
                AtomModel.IsBannerManuallyClosed = true;
                await _eventAggregator.PublishOnUIThreadAsync(new OnErrorMessage()
                {
                    IsError = false,
                    ShowCloseButton = false
                });
                Common.UtcError = null;
            }
            catch (Exception e)
            {
                return;
            }
        }
        /// <summary>
        /// Routes a login-attempt message to one navigation target. The flags are checked in a
        /// fixed order and only the first true one acts, so ShowDashboard wins over ShowProtocol
        /// when both are set.
        /// </summary>
        public void Handle(OnLoginAttemptMessage message)
        {
            try
            {
                if (message.ShowDashboard)
                {
                    CustomSelectedItemIndex = 0;
                    // Activates the first tab without going through the click path, so the
                    // split-tunnel prompt in Change does not run.
                    ChangeActiveItem(MainItems[0], false);
                }
                else if (message.ShowProtocol)
                {
                    RedirectToProtocol();
                }
                else if (message.ShowSettings)
                {

                    RedirectToSettings();
                }
                else if (message.ShowSplitTunneling)
                {
                    RedirectToSplit();
                }
                else if (message.OpenMenu)
                {
                    OpenButton();
                }
            }
            catch (Exception e)
            {
                return;
            }
        }

        /// <summary>
        /// Copies every banner field from the message, replacing the previous values even when the
        /// message leaves them unset. Code and RetryAble are kept because TroubleShoot branches on
        /// them later.
        /// </summary>
        public void Handle(OnErrorMessage message)
        {
            try
            {
                IsError = message.IsError;
                Message = message.Message;
                Heading = message.Heading;
                ActionButtonText = message.ActionButtonText;
                ActionButtonUrl = message.ActionButtonUrl;
                BackgroundColor = message.BackgroundColor;
                ShowCloseButton = message.ShowCloseButton;
                Action = message.Action;
                IsRetryAble = message.RetryAble;
                Code = message.Code;
            }
            catch (Exception e)
            {
                return;
            }

        }

        public void Handle(OnShowLoader message)
        {
            try
            {
                OnFav = message.OnFav;
            }
            catch (Exception e)
            {
                return;
            }
        }

        public void Handle(OnShowSwitchAccountLoader message)
        {
            try
            {
                ShowSwitchAccountLoader = message.ShowSwitchAccountLoader;
            }
            catch (Exception e) { return; }
        }
        public void Handle(OnShowFetchingUserNamesLoader message)
        {
            try
            {
                ShowFetchingUserNamesLoader = message.ShowFetchingUserNamesLoader;
            }
            catch (Exception e) { return; }
        }

        /// <summary>
        /// Stores the loader flag and the inverted success flag in Common before applying them, so
        /// HandleAtomSDKInitialization reads the new values.
        /// </summary>
        public void Handle(OnShowInitializingSdkLoader message)
        {
            try
            {
                Common.IsShowInitializingSdkLoader = message.ShowInitializingSdkLoader;
                Common.IsSdkInitializationFailed = !message.IsSdkInitializationSuccessful;
                HandleAtomSDKInitialization();
            }
            catch (Exception e) { return; }
        }

        /// <summary>
        /// Looks in OptionItems first, so a settings request selects the option entry and forwards
        /// the requested settings sub-tab; only types not found there are looked up in MainItems. A
        /// null request or a null type does nothing.
        /// </summary>
        public void Handle(NavigateToRequest navigationRequest)
        {
            try
            {
                if (navigationRequest != null && navigationRequest.ViewModelType != null)
                {
                    // Find the item in OptionItems that matches the ViewModel type
                    var optionItemsIndex = OptionItems.Index(x =>
                        x != null && x.GetType() == navigationRequest.ViewModelType);

                    if (optionItemsIndex >= 0)
                    {
                        // Select the corresponding tab in OptionItems
                        CustomSelectedOptionsItemIndex = optionItemsIndex;

                        // Set the tab selection if applicable
                        if (OptionItems.ElementAtOrDefault(optionItemsIndex) is SettingsViewModel settingsViewModel)
                        {
                            settingsViewModel.SelectedSettingsTab = navigationRequest.SelectedSettingsTab;
                        }
                        // IndexOf uses the object's equality, so the main tab index is found only
                        // when MainItems holds the same settings instance as OptionItems;
                        // otherwise the index becomes -1.
                        CustomSelectedItemIndex = MainItems.IndexOf(OptionItems[optionItemsIndex]);
                        ActivateItem(OptionItems[optionItemsIndex]);
                    }
                    else
                    {
                        // Find the item in MainItems that matches the ViewModel type
                        var mainItemsIndex = MainItems.Index(x =>
                            x != null && x.GetType() == navigationRequest.ViewModelType);

                        if (mainItemsIndex >= 0)
                        {
                            CustomSelectedItemIndex = mainItemsIndex;
                            ActivateItem(MainItems[mainItemsIndex]);
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Returns the protocol whose name equals the argument, taking the list from AtomModel when
        /// it has entries and from the service otherwise. The list is first narrowed to four names
        /// compared in lower case, but the argument is compared as given: for example "ikev2"
        /// matches an entry named "IKEv2", while "IKEv2" as the argument finds nothing and returns
        /// null.
        /// </summary>
        private async Task<ProtocolModel> GetProtocols(string protocol)
        {
            List<ProtocolModel> allProtocols = new List<ProtocolModel>();

            if (AtomModel.Protocols?.Count > 0)
            {
                allProtocols = AtomModel.Protocols;
            }
            else
            {
                allProtocols = await _atomService.GetProtocols();
            }
            return allProtocols?
                .Where(x => x.Name.ToLower() == "ikev2" || x.Name.ToLower() == "tcp" || x.Name.ToLower() == "udp" || x.Name.ToLower() == "wireguard")
                .ToList()
                .Where(x => x.Name.ToLower() == protocol)
                .FirstOrDefault();
        }
        /// <summary>
        /// Connects through quick connect only on the latest active dashboard and only while
        /// disconnected; a request while connected or connecting is ignored.
        /// </summary>
        public void Handle(ConnectionRequest connectionRequest)
        {
            if (this != _lastDashboardViewModelInstance)
                return;

            try
            {
                if (AtomModel.IsDisconnected)
                {
                    QuickConnectViewModel.Connect();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the matching protocol from GetProtocols, or null when the requested name is not
        /// one of the supported ones.
        /// </summary>
        private async Task<ProtocolModel> IsProtocolsGivenByUser(ConnectionRequest connectionRequest)
        {
            ProtocolModel _protocol = await GetProtocols(connectionRequest.Protocol);
            if (_protocol != null)
            {
                return _protocol;
            }
            return null;
        }

        /// <summary>
        /// Connects to a country for a deep link. With a protocol, popups are hidden while the
        /// protocol is applied, and automatic protocol is turned off and the country connected only
        /// when not already connected; the hide flag is reset afterwards. Without a protocol it
        /// connects regardless of the current state.
        /// </summary>
        private void ConnectCountryWithProtocolByDeepLinks(CountryModel _countryProvidedByUser, ProtocolModel _protocolModel = null)
        {
            if (_protocolModel != null)
            {
                _commonProperties.IsHidePopupsForDeepLinkActions = true;
                _settingsViewModel.SelectedProtocol = _protocolModel;
                if (!AtomModel.IsConnected)
                {
                    _settingsViewModel.IsAutomaticProtocol = false;
                    _countriesConnectViewModel.ConnectCountry(_countryProvidedByUser, false, true, true);
                }
                _commonProperties.IsHidePopupsForDeepLinkActions = false;
            }
            else
            {
                _countriesConnectViewModel.ConnectCountry(_countryProvidedByUser, false, true, true);
            }
        }

        /// <summary>
        /// Same pattern as the country version but connects through quick connect to the
        /// recommended location.
        /// </summary>
        private void ConnectRecommendedCountryByDeepLinks(ProtocolModel _protocolModel = null)
        {
            if (_protocolModel != null)
            {
                _commonProperties.IsHidePopupsForDeepLinkActions = true;
                _settingsViewModel.SelectedProtocol = _protocolModel;
                if (!AtomModel.IsConnected)
                {
                    _settingsViewModel.IsAutomaticProtocol = false;
                    QuickConnectViewModel.Connect();
                }
                _commonProperties.IsHidePopupsForDeepLinkActions = false;
            }
            else
            {
                QuickConnectViewModel.Connect();
            }
        }

        /// <summary>
        /// Finds a country by slug, lower-casing the slug but not the argument, so the caller must
        /// pass a lower-case value. Returns null when nothing matches, and AtomModel.Countries must
        /// not be null.
        /// </summary>
        private CountryModel IsCountryGivenByUser(string _country)
        {
            CountryModel _countryProvidedByUser = AtomModel.Countries
                .Where(x => x.CountrySlug.ToLower() == _country)
                .FirstOrDefault();

            if (_countryProvidedByUser != null)
            {
                return _countryProvidedByUser;
            }
            return null;
        }

        public void Handle(OnUserSwitchedRequest request)
        {

        }

        /// <summary>
        /// Applies the result of SDK initialization: hides the loader, then on success adds the
        /// tray connect item when disconnected and wires the three recent-location tray handlers
        /// once. On failure it switches the troubleshooting overlay to its dependency-missing
        /// state.
        /// </summary>
        public void HandleAtomSDKInitialization()
        {
            ShowInitializingSdkLoader = false;
            if (!Common.IsSdkInitializationFailed)
            {
                if (AtomModel.IsDisconnected)
                {
                    Common.AddConnectMenuItem(Resources.ContextMenuItemConnect);
                }
                // The remove-then-add pair on each handler guarantees one subscription per event
                // even if the flag was reset, and the flag stops rewiring on later calls.
                if (!Common.RecentEventHandlersAdded)
                {
                    //Check for duplicate event and remove one if exist
                    Common.recentEventHandler1 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler1 += OnTrayRecentConnect_Click;
                    Common.recentEventHandler2 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler2 += OnTrayRecentConnect_Click;
                    Common.recentEventHandler3 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler3 += OnTrayRecentConnect_Click;
                    Common.RecentEventHandlersAdded = true;
                }


                // Builds the recent-location entries in the tray menu now that their click
                // handlers are attached.
                Common.AddRecentMenuItem(true);
            }
            else
            {
                // IsAtomDependenciesMissing must be set before IsShowUTC, because the IsShowUTC
                // setter runs TroubleShoot unless dependencies are flagged missing.
                IsAtomDependenciesMissing = true;
                IsShowUTC = true;
                IsLoading = false;
                IsShowUtcButtons = false;
                IsShowDependenciesMissingButtons = true;
                TroubleshootTitle = Resources.ApplicationError;
            }
        }

        /// <summary>
        /// Tray recent-location click. It closes all windows except the one at index 0, walking
        /// down from the last, then connects to the recent location whose name matches the menu
        /// item's name case-insensitively. If nothing matches nothing happens, and any failure is
        /// swallowed.
        /// </summary>
        private void OnTrayRecentConnect_Click(object sender, EventArgs e)
        {
            try
            {
                WindowCollection collection = Application.Current.Windows;
                if (collection != null && collection.Count > 1)
                {
                    for (int i = collection.Count - 1; i > 0; i--)
                    {
                        collection[i].Close();
                    }

                }
                CityModel selectedcity = new CityModel();
                var item = sender as MenuItem;
                LocationModel menuselectedLocation = AtomModel.LocationsRecent?.Where(x => x.Name.ToLower() == item.Name.ToLower()).FirstOrDefault();
                if (menuselectedLocation != null)
                {
                    menuselectedLocation.FromTrayIcon = true;
                    IoC.Get<CountriesConnectViewModel>().ConnectLocationFromSidePanel(menuselectedLocation, ConnectedTo.TrayIcon);
                }
            }
            catch (Exception errordetails)
            {
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        /// <summary>
        /// Back or home action: on the countries tab (index 1) while a country's cities are listed
        /// and the filter is empty, it returns to the country list; otherwise it goes to the first
        /// tab unless a countries dialog is open.
        /// </summary>
        public void Home()
        {
            if (CustomSelectedItemIndex == 1 && CountriesConnectViewModel.ShowCities && CountriesConnectViewModel.Filter.Length < 1)
            {
                CountriesConnectViewModel.BackToCountry();
            }
            else
            {
                if (!CountriesConnectViewModel.IsShowDialog)
                {
                    CustomSelectedItemIndex = 0;
                    CustomSelectedOptionsItemIndex = 0;

                    ChangeActiveItem(MainItems[0], false);
                }
            }
        }

        /// <summary>
        /// The status flags notify only themselves, so the overlay texts are refreshed here;
        /// TroubleShoot sets IsLoading to false after raising a flag, which makes the title,
        /// description and button text recompute.
        /// </summary>
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => IsShowSolution);
                NotifyOfPropertyChange(() => UtcTitle);
                NotifyOfPropertyChange(() => UtcDesc);
                NotifyOfPropertyChange(() => PrimaryCtaText);
            }
        }

        /// <summary>
        /// Always false, so any view bound to it keeps the solution section hidden.
        /// </summary>
        public bool IsShowSolution
        {
            get { return false; }
        }
        /// <summary>
        /// Setting this to true starts a new TroubleShoot run unless the dependency-missing state
        /// is active; setting it to false only hides the overlay.
        /// </summary>
        public bool IsShowUTC
        {
            get { return isShowUTC; }
            set
            {
                isShowUTC = value;
                NotifyOfPropertyChange(() => IsShowUTC);
                if (isShowUTC && !IsAtomDependenciesMissing)
                {
                    TroubleShoot();
                }
            }
        }
        public bool IsShowSupport
        {
            get { return _IsShowSupport; }
            set
            {
                _IsShowSupport = value;
                NotifyOfPropertyChange(() => IsShowSupport);
            }
        }
        public bool IsInvalidCreds
        {
            get { return _IsInvalidCreds; }
            set
            {
                _IsInvalidCreds = value;
                NotifyOfPropertyChange(() => IsInvalidCreds);
            }
        }
        public bool IsAtomDependenciesMissing
        {
            get { return _IsAtomDependenciesMissing; }
            set
            {
                _IsAtomDependenciesMissing = value;
                NotifyOfPropertyChange(() => IsAtomDependenciesMissing);
            }
        }
        public bool IsExpired
        {
            get { return _IsExpired; }
            set
            {
                _IsExpired = value;
                NotifyOfPropertyChange(() => IsExpired);
            }
        }
        public bool IsDisabled
        {
            get { return _IsDisabled; }
            set
            {
                _IsDisabled = value;
                NotifyOfPropertyChange(() => IsDisabled);
            }
        }
        public bool IsInactive
        {
            get { return _IsInactive; }
            set
            {
                _IsInactive = value;
                NotifyOfPropertyChange(() => IsInactive);
            }
        }
        public bool IsTryLocation
        {
            get { return _IsTryLocation; }
            set
            {
                _IsTryLocation = value;
                NotifyOfPropertyChange(() => IsTryLocation);
            }
        }
        public bool IsTryProtocol
        {
            get { return _IsTryProtocol; }
            set
            {
                _IsTryProtocol = value;
                NotifyOfPropertyChange(() => IsTryProtocol);
            }
        }
        public bool IsRetryAble
        {
            get { return _IsRetryAble; }
            set
            {
                _IsRetryAble = value;
                NotifyOfPropertyChange(() => IsRetryAble);
            }
        }
        public bool IsTryAgain
        {
            get { return _IsTryAgain; }
            set
            {
                _IsTryAgain = value;
                NotifyOfPropertyChange(() => IsTryAgain);
            }
        }
        public bool IsContactSupport
        {
            get { return _IsContactSupport; }
            set
            {
                _IsContactSupport = value;
                NotifyOfPropertyChange(() => IsContactSupport);
            }
        }
        public bool IsContactSupport5059
        {
            get { return _IsContactSupportFor5059; }
            set
            {
                _IsContactSupportFor5059 = value;
                NotifyOfPropertyChange(() => IsContactSupport5059);
            }
        }
        public string TroubleshootTitle
        {
            get { return _TroubleshootTitle; }
            set
            {
                _TroubleshootTitle = value;
                NotifyOfPropertyChange(() => TroubleshootTitle);
            }
        }
        /// <summary>
        /// Overlay title chosen by the first true flag in a fixed priority: invalid credentials,
        /// expired, disabled, try location, try protocol, try again, contact support, then
        /// dependencies missing. For example, with IsExpired and IsTryLocation both true the
        /// expired title is shown. With no flag set it returns an empty string.
        /// </summary>
        public string UtcTitle
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Resources.InvalidCredentials;
                }
                if (IsExpired)
                {
                    return Resources.AccountIsExpired;
                }
                if (IsDisabled)
                {
                    return Resources.AccountIsDisabled;
                }
                if (IsTryLocation)
                {
                    return Resources.TryAnotherLocation;
                }
                if (IsTryProtocol)
                {
                    return Resources.EnableAutomaticProtocol;
                }
                if (IsTryAgain)
                {
                    return Resources.UtcDedicatedTryAgainTitle;
                }
                if (IsContactSupport || IsContactSupport5059)
                {
                    return Resources.UtcDedicatedContactTitle;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Resources.AtomDependenciesMissingTitle;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same priority as UtcTitle, except that the two contact-support flags give separate
        /// descriptions.
        /// </summary>
        public string UtcDesc
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Resources.InvalidCredentialsDesc;
                }
                if (IsExpired)
                {
                    return Resources.AccountIsExpiredDesc;
                }
                if (IsDisabled)
                {
                    return Resources.AccountIsDisabledDesc;
                }
                if (IsTryLocation)
                {
                    return Resources.TryAnotherLocationDesc;
                }
                if (IsTryProtocol)
                {
                    return Resources.EnableAutomaticProtocolDesc;
                }
                if (IsTryAgain)
                {
                    return Resources.UtcDedicatedTryAgainDesc;
                }
                if (IsContactSupport)
                {
                    return Resources.UtcDedicatedContactDesc;
                }
                if (IsContactSupport5059)
                {
                    return Resources.UtcDedicatedContactDesc5059;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Resources.AtomDependenciesMissingDesc;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Button text in the same priority order as UtcTitle; PrimaryCTA performs the matching
        /// action.
        /// </summary>
        public string PrimaryCtaText
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Resources.Logout;
                }
                if (IsExpired)
                {
                    return Resources.ExpireStickBannerButtonText;
                }
                if (IsDisabled)
                {
                    return Resources.ConnectSupportAgent;
                }
                if (IsTryLocation)
                {
                    return Resources.ChangeLocation;
                }
                if (IsTryProtocol)
                {
                    return Resources.ChangeVPNProtocol;
                }
                if (IsTryAgain)
                {
                    return Resources.TryAgain;
                }
                if (IsContactSupport || IsContactSupport5059)
                {
                    return Resources.ContactSupport;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Resources.Restart;
                }
                return string.Empty;
            }
        }
        public ISettingsProvider Settings { get; }

        /// <summary>
        /// Diagnoses a failed connection and raises one status flag for the overlay. It first
        /// clears every flag and shows the loader. For any code other than 5059 it refreshes the
        /// auth token and profile, then checks in order: VPN users, migration, the selected user's
        /// status, and for non-email logins the stored password; what remains is chosen by
        /// connection source and settings. Code 5059 goes straight to the dedicated contact state.
        /// Any exception shows the generic problem dialog.
        /// </summary>
        public async void TroubleShoot()
        {

            IsLoading = true;
            IsShowSupport = false;
            IsInvalidCreds = false;
            IsExpired = false;
            IsDisabled = false;
            IsTryLocation = false;
            IsTryProtocol = false;
            IsTryAgain = false;
            IsContactSupport = false;
            IsContactSupport5059 = false;
            var message = string.Empty;
            try
            {
                if (Code != 5059)
                {
                    await AuthTokenHelper.GetAuthToken();
                    Common.loginReply = await _dialerToServerService.GetUserProfile();
                    // Keeps the old profile when the refresh returns null, so AtomModel.Profile is
                    // never set to null here.
                    AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
                    if ((Common.loginReply != null && Common.loginReply.header.response_code == 200))
                    {
                        if (Common.loginReply.body != null)
                        {
                            Settings.LoginMethod = Common.loginReply.body.Method;
                            if (Common.loginReply.body.VPNUsers == null || Common.loginReply.body.VPNUsers?.Count <= 0)
                            {

                                ShowMessageBox(MessageBoxFor.VPNUserNotFound, -1);
                                // Writes the backing field, not the property, so the setter does
                                // not notify or start another TroubleShoot run; ShowMessageBox has
                                // already cleared the overlay through ClearUTC.
                                isShowUTC = false;
                                IsError = false;
                                return;
                            }

                            if (!Common.loginReply.body.IsMigrated)
                            {
                                ShowMessageBox(MessageBoxFor.MigrationAlert, -1);
                                isShowUTC = false;
                                IsError = false;
                                return;
                            }

                            Common.VpnUsernames = Common.loginReply.body.VPNUsers;
                            // Re-selects the current VPN user from the fresh list by username; if
                            // it is no longer there the selection becomes null and the status
                            // checks below fall through.
                            Common.SelectedVpnUsername = Common.VpnUsernames?.Where(x => x.username == Common.SelectedVpnUsername.username).FirstOrDefault();

                            if (Common.SelectedVpnUsername?.status == UserStatusCode.Expired.ToString())
                            {
                                IsExpired = true;
                                IsLoading = false;
                                return;
                            }
                            else if (Common.SelectedVpnUsername?.status == UserStatusCode.Disabled.ToString())
                            {
                                IsDisabled = true;
                                IsLoading = false;
                                return;
                            }
                            else if (Common.loginReply.body.Method != LoginMethod.email.ToString())
                            {
                                // For non-email logins the server key for the selected user is
                                // fetched and decrypted; if it differs from the password in
                                // AtomModel the credentials are reported invalid.
                                LoginReply passwordReply = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username.ToLower(), AtomModel.UUID);

                                if (passwordReply.body != null && !string.IsNullOrEmpty(passwordReply.body.password))
                                {
                                    if (AtomModel.Password != Manager.Decrypt(passwordReply.body.password, true))
                                    {
                                        IsInvalidCreds = true;
                                        IsLoading = false;
                                        return;
                                    }
                                }
                                else
                                {
                                    // An empty key with a non-migrated body shows the
                                    // account-not-available dialog with the response code; every
                                    // other empty case shows the generic dialog.
                                    if (passwordReply.body != null && !passwordReply.body.is_migrated)
                                    {
                                        ShowMessageBox(MessageBoxFor.AccountNotAvailable, passwordReply.header.response_code);
                                        return;
                                    }
                                    else
                                    {
                                        ShowMessageBox(MessageBoxFor.Problemencountered, -1);

                                        return;
                                    }

                                }

                            }

                            // Once the account checks pass: a dedicated-IP connection offers try
                            // again when the error was retryable and contact support when it was
                            // not; other connections suggest a protocol change when automatic
                            // protocol is off and a location change when it is on.
                            if (AtomModel.connectingFrom == ConnectingFrom.Dedicated)
                            {
                                if (IsRetryAble)
                                {
                                    IsTryAgain = true;
                                    IsShowSupport = true;
                                }
                                else
                                {
                                    IsContactSupport = true;
                                }
                                IsLoading = false;
                            }
                            else
                            {
                                if (!Common.UserSettings.IsAutomaticProtocol)
                                {
                                    IsTryProtocol = true;
                                    IsLoading = false;
                                }
                                else
                                {
                                    IsTryLocation = true;
                                    IsLoading = false;
                                    IsShowSupport = true;
                                }
                            }
                        }
                        else
                        {
                            ShowMessageBox(MessageBoxFor.Problemencountered, -1);
                            isShowUTC = false;
                            IsError = false;
                            return;
                        }
                    }
                    else
                    {
                        // A failed or non-200 profile response is treated as invalid credentials,
                        // which leads to logout.
                        IsInvalidCreds = true;
                        IsLoading = false;
                    }
                }
                else
                {
                    IsContactSupport5059 = true;
                    IsLoading = false;
                }
            }
            catch (Exception e)
            {
                ShowMessageBox(MessageBoxFor.Problemencountered, -1);
            }
        }

        /// <summary>
        /// Shows the dialog for the given case and then always closes the overlay through ClearUTC.
        /// The code is used only by AccountNotAvailable, which appends it to the message; for
        /// example 403 is added to the end of the text.
        /// </summary>
        void ShowMessageBox(MessageBoxFor Type, int code = -1)
        {
            switch (Type)
            {
                case MessageBoxFor.MigrationAlert:
                    if (MessageBoxExtended.Show(Resources.MigrationContent, Resources.MessageBoxAccountSecurityCaption, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.Migrate) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.google.com/"), true);
                    }
                    ClearUTC();
                    break;
                case MessageBoxFor.VPNUserNotFound:
                    ClearUTC();
                    break;
                case MessageBoxFor.AccountNotAvailable:
                    if (MessageBoxExtended.Show(Resources.AccountNotAvailableMessage + code.ToString(), Resources.MessageBoxSorryCaption, MessageBoxButton.OKCancel, Resources.GARVARENAlert, false, Resources.ContactSupport, Resources.Cancel) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
                    }
                    ClearUTC();
                    break;
                case MessageBoxFor.Problemencountered:
                    MessageBoxExtended.Show(Resources.SomethingwentwrongUtc, Resources.MessageBoxSorryCaption, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK);
                    ClearUTC();
                    break;
            }
        }
        /// <summary>
        /// Runs the action behind the overlay's primary button, checking flags in the same order as
        /// PrimaryCtaText so the action matches the label. IsInactive shares the contact-support
        /// action with IsDisabled. With no flag set nothing happens.
        /// </summary>
        public void PrimaryCTA()
        {
            if (IsInvalidCreds)
            {
                LogoutUtc();
                return;
            }
            if (IsExpired)
            {
                RenewNow();
                return;
            }
            if (IsDisabled || IsInactive)
            {
                ContactSupport();
                return;
            }
            if (IsTryLocation)
            {
                TryLocation();
                return;
            }
            if (IsTryProtocol)
            {
                TryProtocol();
                return;
            }
            if (IsTryAgain)
            {
                TryAgainDedicatedIp();
                return;
            }
            if (IsContactSupport)
            {
                ContactSupport();
                return;
            }
            if (IsContactSupport5059)
            {
                RouteToChat();
            }

        }

        /// <summary>
        /// Dismiss button of the overlay; it hides the overlay and clears the error without any
        /// other action.
        /// </summary>
        public void Cancel()
        {
            ClearUTC();
        }
        /// <summary>
        /// Logs out from the overlay. It clears the overlay and resets the login, account and
        /// location state, disconnects if connected, drops the saved credentials unless remember-me
        /// is set, persists the settings and removes the tray items. Only then does it publish the
        /// message that shows the login screen, so the login view starts from the reset state.
        /// </summary>
        public async void LogoutUtc()
        {
            ClearUTC();
            Common.IsFromLogout = true;
            Common.UserPressedLogout = true;
            AtomModel.IsLoggedIn = false;
            Common.IsExpiredUser = false;
            Common.IsGigaNews = false;
            Common.IsDisabledUser = false;
            Common.IsInActiveUser = false;
            Common.KillMessageBoxIsBusy = false;
            AtomModel.Profile = new ProfileReply();
            AtomModel.BeforeConnectionLocation = string.Empty;
            AtomModel.AfterConnectionLocation = string.Empty;
            Common.LoadFastestServer = true;
            if (AtomModel.IsConnected)
                _atomService.Disconnect(true);

            if (!Properties.Settings.Default.RememberMe)
            {
                Settings.Username = string.Empty;
                Settings.Password = string.Empty;
            }
            AtomModel.IsBannerManuallyClosed = false;
            Properties.Settings.Default.IsLoggedInWithAuth = false;
            Properties.Settings.Default.Save();
            Common.RemoveMenuItem(Resources.ContextMenuItemConnect);
            Common.RemoveRecentsFromTrayOnLogout();

            await Common.SaveSettings(true);
            await _eventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowLogin = true });
        }
        /// <summary>
        /// Opens the renewal page (which page depends on a flag in Common) and then clears the
        /// overlay.
        /// </summary>
        public void RenewNow()
        {

            if (Common.IsGigaNews)
            {
                BrowserHelper.OpenBrowser("", "https://giganews.com/", true);
            }
            else
            {
                BrowserHelper.OpenBrowser("", Common.GenerateLink("https://auth.vpnprovider.example/realms/members/protocol/openid-connect/auth?client_id=CLIENT_ID_PLACEHOLDER&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.vpnprovider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=STATE_PLACEHOLDER&code_challenge=CODE_CHALLENGE_PLACEHOLDER&code_challenge_method=S256"), true);

            }
           
            ClearUTC();
        }
        /// <summary>
        /// Outside dedicated-IP connections it prefers the ActionButtonUrl from the last banner and
        /// falls back to the support page when that is empty; dedicated connections always open the
        /// support page. The overlay is cleared afterwards.
        /// </summary>
        public void ContactSupport()
        {
            if (AtomModel.connectingFrom != ConnectingFrom.Dedicated)
            {
                if (!string.IsNullOrEmpty(ActionButtonUrl))
                {
                    BrowserHelper.OpenBrowser("", ActionButtonUrl, true);
                }
                else
                {
                    BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
                }
            }
            else
            {
                BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
            }
            ClearUTC();
        }
        /// <summary>
        /// Opens the support page but leaves the overlay up, unlike ContactSupport.
        /// </summary>
        public void RouteToChat()
        {
            BrowserHelper.OpenBrowser("", "https://www.vpnprovider.example/", true);
        }
        /// <summary>
        /// Switches to the countries tab by its fixed index 1 and clears the overlay.
        /// </summary>
        public void TryLocation()
        {
            CustomSelectedItemIndex = 1;
            ChangeActiveItem(MainItems[1], false);
            ClearUTC();
        }
        public void TryProtocol()
        {
            RedirectToProtocol();
            ClearUTC();
        }
        /// <summary>
        /// The overlay is cleared before the dedicated-IP reconnect starts, so a new failure can
        /// raise it again.
        /// </summary>
        public void TryAgainDedicatedIp()
        {
            ClearUTC();
            IoC.Get<CountriesConnectViewModel>().ConnectFromDedicatedIP();
        }
        /// <summary>
        /// Sets the settings sub-tab in Common to 0 before activating settings, and -1 deselects
        /// the option list. The settings tab is found by type, so its position in MainItems may
        /// change.
        /// </summary>
        public void RedirectToSettings()
        {
            Common.SettingsTabIndex = 0;
            CustomSelectedOptionsItemIndex = -1;
            var settingsTabIndex = GetSettingsTabIndex();
            CustomSelectedItemIndex = settingsTabIndex;
            ChangeActiveItem(MainItems[settingsTabIndex], false);
        }
        /// <summary>
        /// Despite the settings sub-tab reset, this activates MainItems[1], the countries tab.
        /// </summary>
        public void RedirectToLocation()
        {
            Common.SettingsTabIndex = 0;
            CustomSelectedOptionsItemIndex = 0;

            CustomSelectedItemIndex = 1;
            ChangeActiveItem(MainItems[1], false);
        }
        /// <summary>
        /// Same as RedirectToSettings but with the protocol sub-tab stored in Common first.
        /// </summary>
        public void RedirectToProtocol()
        {
            Common.SettingsTabIndex = (int)SettingsTab.Protocol;
            CustomSelectedOptionsItemIndex = -1;
            var settingsTabIndex = GetSettingsTabIndex();
            CustomSelectedItemIndex = settingsTabIndex;
            ChangeActiveItem(MainItems[settingsTabIndex], false);
        }

        /// <summary>
        /// Same as RedirectToSettings but with the split-tunnel sub-tab stored in Common first.
        /// </summary>
        public void RedirectToSplit()
        {
            Common.SettingsTabIndex = (int)SettingsTab.Split;
            CustomSelectedOptionsItemIndex = -1;
            var settingsTabIndex = GetSettingsTabIndex();
            CustomSelectedItemIndex = settingsTabIndex;
            ChangeActiveItem(MainItems[settingsTabIndex], false);
        }

        /// <summary>
        /// Position of the first SettingsViewModel in MainItems, 5 with the constructor's list.
        /// With none present it returns -1, and the callers' MainItems[-1] would throw, so
        /// MainItems must keep a settings entry.
        /// </summary>
        private int GetSettingsTabIndex()
        {
            return MainItems.IndexOf(MainItems.FirstOrDefault(x => x?.GetType() == typeof(SettingsViewModel)));
        }

        /// <summary>
        /// Hides the overlay and the banner, drops the stored UTC error and re-enables the tray
        /// items that the try-to-be-there action disabled. Setting IsShowUTC to false does not
        /// start TroubleShoot.
        /// </summary>
        public void ClearUTC()
        {
            IsShowUTC = false;
            IsError = false;
            Common.UtcError = null;
            Common.EnableTrayItems();
            IsShowSupport = false;
        }

        /// <summary>
        /// Starts a new process from the application's own executable, then shuts down the current
        /// one.
        /// </summary>
        public void Restart()
        {
            Process.Start(Application.ResourceAssembly.Location);

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens a help page and then terminates the process at once through Exit.
        /// </summary>
        public void MoreDetails()
        {
            BrowserHelper.OpenBrowser("", "https://www.google.com/", true);
            Exit();
        }
        /// <summary>
        /// Environment.Exit ends the process immediately with code 0, without the normal WPF
        /// shutdown sequence.
        /// </summary>
        public void Exit()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Asks for confirmation; on OK the installation loader is turned on and straight back off.
        /// </summary>
        private async Task InstallApp()
        {
            if (MessageBoxExtended.Show(Resources.ReInstallGARVARENAppMessage, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.Proceed, Resources.Cancel) == MessageBoxResult.OK)
            {
                ShowLoaderForAtomInstallation = true;
                ShowLoaderForAtomInstallation = false;
            }
        }

        /// <summary>
        /// Runs entirely on a thread-pool task. It loads protocols, countries with pings and cities
        /// into AtomModel and saves the countries as JSON in the application settings. Then, if
        /// auto-connect applies or deep links are queued and nothing is connected or connecting, it
        /// connects according to the chosen auto-connect option.
        /// </summary>
        private async Task AutoConnectAfterLaunch()
        {
            await Task.Run(async () =>
            {
                AtomModel.Protocols = await _atomService.GetProtocols();
                // ContinueWith stores the result when the countries task completes, and the await
                // waits for that continuation, so Countries is set before it is serialized below.
                await _atomService.GetCountriesWithPingByProtocol(string.Empty).ContinueWith(result =>
                {
                    AtomModel.Countries = result.Result;
                });
                AtomModel.Cities = await _atomService.GetCities();
                Properties.Settings.Default.AllCountries = JsonConvert.SerializeObject(AtomModel.Countries);
                Properties.Settings.Default.Save();

                // Queued deep links trigger this path even when auto-connect is off or the user
                // logged out.
                if ((Common.UserSettings.AutoConnect && !Common.UserPressedLogout) || Common.DeepLinksQueue.Count > 0)
                {
                    if (AtomModel.IsDisconnected && !AtomModel.IsConnecting)
                    {
                        AtomModel.BeforeConnectionLocation = string.Empty;
                        // With no option selected or an empty name, nothing connects; the
                        // connection source fields are set only when an option exists.
                        if (Common.UserSettings.SelectedAutoConnectOption != null && !string.IsNullOrEmpty(Common.UserSettings.SelectedAutoConnectOption.Name))
                        {
                            AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.ConnectOnLaunch;
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.System;
                            AtomModel.ConnectedTo = ConnectedTo.AutoConnectFeature;
                            // Options are matched by exact display name, so a renamed or
                            // differently cased option matches no case and nothing connects.
                            switch (Common.UserSettings.SelectedAutoConnectOption.Name)
                            {                              
                                case "Recently Connected Location":
                                    if (AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0)
                                    {
                                        // Uses the first recent location whose protocol is
                                        // supported, and records a city or country side-panel
                                        // source depending on whether it is a city. If there are
                                        // no recent locations or none are supported, it falls back
                                        // to quick connect.
                                        if (AtomModel.LocationsRecent.Where(x => x.ProtocolSupported).Any())
                                        {
                                            if (AtomModel.LocationsRecent.Where(x => x.ProtocolSupported).FirstOrDefault().IsCity)
                                            {
                                                AtomModel.connectingFrom = ConnectingFrom.LocationFromSidePanel;
                                            }
                                            else
                                            {
                                                AtomModel.connectingFrom = ConnectingFrom.CountryFromSidePanel;
                                            }

                                            _countriesConnectViewModel.ConnectLocationFromSidePanel(AtomModel.LocationsRecent.Where(x => x.ProtocolSupported).FirstOrDefault(), ConnectedTo.AutoConnectFeature, true);

                                        }
                                        else
                                        {
                                            QuickConnectViewModel.Connect(true);
                                        }
                                    }
                                    else
                                    {
                                        QuickConnectViewModel.Connect(true);
                                    }
                                    break;
                                case "Recommended Location":

                                    QuickConnectViewModel.Connect(true);
                                    break;
                                case "Specific Location":
                                    _countriesConnectViewModel.ConnectLocationFromSidePanel(Common.UserSettings.AutoConnectSelectedLocation, ConnectedTo.AutoConnectFeature, true);

                                    break;

                            }

                        }

                    }
                }
            });
        }

        /// <summary>
        /// Lets other components ask for the launch auto-connect later, for example once data is
        /// ready; it reruns the whole load-then-connect sequence.
        /// </summary>
        public async void Handle(OnAutoConnecAfterAppLaunch message)
        {
            await AutoConnectAfterLaunch();
        }
    }
}
