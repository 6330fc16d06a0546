/*
 * Runs the home dashboard of the VPN client. When the screen activates it shows account and
 * connectivity banners. It starts, cancels, pauses and ends connections through IAtomService, and
 * it keeps the connected-time counter, favorite marks, session rating and port-forwarding details
 * current. Most state lives in AtomModel, Common and ConnectionStatus rather than in this class,
 * so other view models read the same flags. Caliburn.Micro calls OnInitialize, OnActivate and
 * OnViewLoaded. OnInitialize must run before GetPortForwardingDetails, because it adds the
 * connection-details flyout that method looks up.
 */
using Caliburn.Micro;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using GARVAREN.App.Extension;

namespace GARVAREN.App.ViewModels
{
    public class QuickConnectViewModel : ConnectionStatus
    {
        private readonly IAtomService _atomService;
        private readonly IDialerToServerService _dialerToServerService;
        private readonly IEventAggregator _events;
        /// <summary>
        /// Holds the fastest-location state. OnActivate fills it in the background and Connect
        /// reads it to pick a city, a country or a plain quick connect. It is also used for
        /// side-panel connects, favorite marking and recomputing the fastest location after a
        /// cancel.
        /// </summary>
        private readonly CountriesConnectViewModel _countriesConnectViewModel;
        /// <summary>
        /// Receives StatusModel objects so the status panel shows the reconnect-on-launch state and
        /// the result of the connected-location lookup.
        /// </summary>
        private readonly ConnectionStatusViewModel _connectionStatusViewModel;
        /// <summary>
        /// Only Disconnect uses it, to run a pending automatic update once the tunnel is being
        /// taken down.
        /// </summary>
        private readonly UpdateViewModel _updateViewModel;
        
        /// <summary>
        /// Starts true, so the pause button is visible until Pause hides it; Resume shows it again.
        /// </summary>
        private bool _showPauseButton = true;
        
        private System.Timers.Timer SurveyContentCheckingTimer;

        /// <summary>
        /// Holds the most recent thank-you timer. Each rating creates a new timer here, and the
        /// Elapsed handler disposes whichever one fired.
        /// </summary>
        private System.Timers.Timer PostSessionFeedbackThankyouLabelTimer;

        /// <summary>
        /// Starts true. FastestServer and DedicatedServer clear this flag or _isDedicatedServer, so
        /// after either toggle at most one of the two is true.
        /// </summary>
        private bool _isFastestServer = true;

        /// <summary>
        /// A copy of AtomModel.BackgroundVpnStatus taken in OnActivate before that flag is cleared.
        /// OnViewLoaded reads it to decide whether the saved server preferences are kept.
        /// </summary>
        private bool _isLastConnectionWasConnected;

        private DashboardNotificationModel notificationModel;

        /// <summary>
        /// Stays false until ten seconds after each activation, when OnActivate sets it on the UI
        /// thread.
        /// </summary>
        private bool _IsUIReady = false;

        private bool _isDedicatedServer = false;

        private bool isOpen = false;

        public QuickConnectViewModel(IDialerToServerService dialerToServerService,
                                    IAtomService atomService, 
                                    IEventAggregator events,
                                    CountriesConnectViewModel countriesConnectViewModel,
                                    ConnectionStatusViewModel connectionStatusViewModel,
                                    UpdateViewModel updateViewModel,
                                    IPortForwardingDetailsService pfDetailsService,
                                    IDashboardNotificationsService dashboardNotifications)
        {
            // Once a step in this try throws, the rest of the try is skipped. For example, if the
            // resource lookup fails, the injected services assigned after it keep their null
            // defaults. The exception is discarded, so construction still completes.
            try
            {
                AutomationId = "ic_home_menu";
                DisplayName = "ic_menu_home";
                // The image is looked up under the same key that DisplayName holds. The `as` cast
                // yields null when the resource is missing or is not a DrawingImage.
                DisplayImage = Application.Current.Resources[DisplayName] as DrawingImage;
              
                DisplayItemName = Resources.HomeMenuText;

                _atomService = atomService;
                _dialerToServerService = dialerToServerService;
                _events = events;
                _countriesConnectViewModel = countriesConnectViewModel;
                _connectionStatusViewModel = connectionStatusViewModel;
                _updateViewModel = updateViewModel;

                FlyoutViewModels = new BindableCollection<FlyoutBaseViewModel>();                

                // Registers this instance with the aggregator so it can receive published
                // messages. It runs last in the try, so a failure earlier in the try leaves the
                // instance unsubscribed.
                _events.Subscribe(this);                
            }
            catch (Exception e)
            {
            }
            // These two assignments sit outside the try, so they are made even when the try above
            // fails part way.
            PFDetailsService = pfDetailsService;
            DashboardNotifications = dashboardNotifications;
        }

       
        public bool ShowPauseButton
        {
            get
            {
                return _showPauseButton;
            }
            set
            {
                // Notifies only on a real change, so repeated Pause or Resume calls raise no extra
                // property events.
                if (_showPauseButton != value)
                {
                    _showPauseButton = value;
                    NotifyOfPropertyChange(() => ShowPauseButton);
                }
            }
        }

       

        /// <summary>
        /// Hides the pause button before asking the service to pause, so the view switches to
        /// resume at once. If the service call throws, the exception is discarded and the button
        /// stays hidden.
        /// </summary>
        public void Pause()
        {
            try
            {
                ShowPauseButton = false;
                _atomService.Pause();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Shows the pause button again before resuming. Unlike Pause, an exception from the
        /// service here reaches the caller.
        /// </summary>
        public void Resume()
        {
            ShowPauseButton = true;
            _atomService.Resume();
        }

        public IObservableCollection<FlyoutBaseViewModel> FlyoutViewModels { get; }

        public DashboardNotificationModel NotificationModel
        {
            get
            {
                return notificationModel;
            }
            set
            {
                // Notifies on every assignment, including when the same model is set again.
                notificationModel = value;

                NotifyOfPropertyChange(() => NotificationModel);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Built once per initialization and added to FlyoutViewModels.
            // GetPortForwardingDetails later finds it there by its exact runtime type.
            var connectionDetailsFlyout = new FlyoutConnectionDetailsViewModel(_events, IoC.Get<IWindowManager>(), IoC.Get<GetDedicatedAddOnViewModel>());
            connectionDetailsFlyout.EventAggregator = _events;

            FlyoutViewModels.Add(connectionDetailsFlyout);
        }

        /// <summary>
        /// This is async void, so Caliburn does not wait for the awaited banner messages, and an
        /// exception in the first try is discarded. The banner chain shows at most one message,
        /// checked in this order: no subscription; expired; unpaid; disabled; inactive; a
        /// successful migration, which only clears its flag; and last a warning when a connection
        /// attempt is running while the internet is down.
        /// </summary>
        protected override async void OnActivate()
        {
            try
            {
                // Clears any banner left from before, so only the one chosen below remains.
                await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
               
                NotifyOfPropertyChange("IsFastestServer");
                #region Panel

                // Reads the dashboard notification from the service each time the screen
                // activates.
                DashboardNotificationModel notification = DashboardNotifications.GetNotification();

                // When the service returns null, the previous notification is kept rather than
                // cleared.
                NotificationModel = notification is null ? NotificationModel : notification;


                #endregion Panel

                AtomModel.IsSplitEnable = Common.UserSettings.IsSplitEnable;

                AtomModel.ActiveTab = TabScreen.Home;
                if (!Common.HasSubscription)
                {
                    await _events.PublishOnUIThreadAsync(new OnErrorMessage
                    {
                        IsError = true,
                        Message = Resources.AccountWithNoSubscriptionMessage,
                        Heading = Resources.MessageBoxAlertCaption,
                        ActionButtonText = Resources.BuyNowButtonText,
                        BackgroundColor = "#FFD5D5",
                        ShowCloseButton = false,
                        Action = NonTroubleshootAction.UpgradeNow.ToString()
                    });
                }
                else
                {
                    if (Common.IsExpiredUser) // ALL Expired Accounts Needs to be show sticky banner
                    {
                        if (Common.IsGigaNews)
                        {

                            // Expired accounts get a banner that can be closed, with a button link
                            // built by Common.GenerateLink. The two branches differ only in their
                            // resource texts.
                            await _events.PublishOnUIThreadAsync(new OnErrorMessage
                            {
                                IsError = true,
                                Message = Resources.GigaNewsExpireStickBannerMessage,
                                Heading = Resources.GigaNewsExpireStickBannerTitle,
                                ActionButtonText = Resources.GigaNewsExpireStickBannerButtonText,
                                BackgroundColor = "#FFD5D5",
                                ShowCloseButton = true,
                                ActionButtonUrl = Common.GenerateLink("https://auth.provider.example/realms/provider/protocol/openid-connect/auth?client_id=member-area&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.provider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=r3QbUzszEdB1z0JliV-eFruhkRksu90kMQ2EyTAuxLI&code_challenge=Oa8uswQv0PB1LcnG8S2AyYfh4KdjY4UFv2IQCmAVqVw&code_challenge_method=S256")
                            });
                        }
                        else
                        {
                            await _events.PublishOnUIThreadAsync(new OnErrorMessage
                            {
                                IsError = true,
                                Message = Resources.ExpireStickBannerMessage,
                                Heading = Resources.ExpireStickBannerTitle,
                                ActionButtonText = Resources.ExpireStickBannerButtonText,
                                BackgroundColor = "#FFD5D5",
                                ShowCloseButton = true,
                                ActionButtonUrl = Common.GenerateLink("https://auth.provider.example/realms/provider/protocol/openid-connect/auth?client_id=member-area&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.provider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=r3QbUzszEdB1z0JliV-eFruhkRksu90kMQ2EyTAuxLI&code_challenge=Oa8uswQv0PB1LcnG8S2AyYfh4KdjY4UFv2IQCmAVqVw&code_challenge_method=S256")
                            });
                        }


                    }
                    else if (Common.IsUnpaidUser)
                    {
                        // The unpaid banner uses fixed English text instead of resources, and its
                        // button link is built by Common.GenerateLink like the expired ones.
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = true,
                            Message = "To start using GARVAREN, you need to buy a subscription.",
                            Heading = "Subscription Required ",
                            ActionButtonText = Resources.BuyNowButtonText,
                            BackgroundColor = "#FFD5D5",
                            ShowCloseButton = true,
                            ActionButtonUrl = Common.GenerateLink("https://www.provider.example/pricing")
                        });
                    }
                    else if (Common.IsDisabledUser)
                    {
                        // Disabled and inactive accounts get banners without a close button, and
                        // both point their action button at the same site root.
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = true,
                            Message = Resources.DisableStickBannerMessage,
                            Heading = Resources.DisableStickBannerTitle,
                            ActionButtonText = Resources.DisableStickBannerButtonText,
                            ActionButtonUrl = "https://www.provider.example/",
                            BackgroundColor = "#FFD5D5",
                            ShowCloseButton = false,

                        });
                    }

                    else if (Common.IsInActiveUser)
                    {
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = true,
                            Message = Resources.InactiveStickBannerMessage,
                            Heading = Resources.InactiveStickBannerTitle,
                            ActionButtonText = Resources.InactiveStickBannerButtonText,
                            ActionButtonUrl = "https://www.provider.example/",
                            BackgroundColor = "#FFD5D5",
                            ShowCloseButton = false,

                        });
                    }
                    else if(Common.HasMigrationPerformedAndSucceeded)
                    {
                        // A successful migration suppresses every later banner in this chain for
                        // this activation. The flag is then reset, so the next activation checks
                        // the conditions again.
                        Common.HasMigrationPerformedAndSucceeded = false;
                    }
                    else if (AtomModel.IsConnecting && AtomModel.IsInternetDown)
                    {
                       
                        // Reached only when no account condition matched. The warning shows only
                        // while a connection attempt is running and AtomModel reports the internet
                        // as down.
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = true,
                            Heading = Resources.Warning + " ",
                            Message = Resources.NoInternetConnection,
                            BackgroundColor = "#FFEDBF",
                            ShowCloseButton = true
                        });
                    }
                }

                // While a connection attempt is running, the status shows Disconnected; otherwise
                // it shows None.
                if (!ConnectionStatus.IsConnecting)
                {
                    ConnectionStatus.ConnectedTo = ConnectedTo.None;
                }
                else
                {
                    ConnectionStatus.ConnectedTo = ConnectedTo.Disconnected;
                }

                // The first entry of the recent list is taken as the most recent; the value is
                // null when the list is empty.
                ConnectionStatus.RecentlyConnected = AtomModel.LocationsRecent.FirstOrDefault();

             

                // Copied before the flag is cleared below, so OnViewLoaded can still tell whether
                // the VPN was up at launch.
                _isLastConnectionWasConnected = AtomModel.BackgroundVpnStatus;

                // Handles a VPN that was already up when the app started. Favorites and the
                // connected location load on pool threads, and the duration timer is created if it
                // is missing. The status view is told the state is Connected with
                // IsFromReconnectOnLaunch set. Clearing the flag at the end stops a later
                // activation from repeating this.
                if (AtomModel.BackgroundVpnStatus)
                {
                    //read fav on initialize
                    Task.Run(() => Common.ReadFavoriteJson());
                    // Runs off the UI thread. GetConnectedLocation pushes the status only if
                    // AtomModel.IsConnected is true by the time its lookup finishes.
                    Task.Run(() => GetConnectedLocation());

                    // The timer lives in ConnectionStatus and is created only once.
                    // initializeDurationtimer checks for null again.
                    if (ConnectionStatus.Graph_Timer == null)
                    {
                        initializeDurationtimer();
                    }

                    var statusModel = new StatusModel
                    {
                        StatusString = Resources.ConnectionStatusConnected,
                        CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connected,
                        IsFromReconnectOnLaunch = true
                    };

                    _connectionStatusViewModel.StatusHandling(statusModel);

                    AtomModel.BackgroundVpnStatus = false;
                }

                // The fastest-server lookup runs once. The flag is cleared right after the
                // background task starts, not when it ends, so another activation during the
                // lookup does not start a second one. A load only happens while disconnected.
                if (Common.LoadFastestServer && AtomModel.IsDisconnected)
                {
                    var statusModel = new StatusModel { IsFetchingFastestServer = true };
                    // Shows the fetching state before the lookup starts. The catch below clears it
                    // if the lookup fails.
                    SetCountryCityFlag(statusModel);

                    Task.Run(() => Common.ReadFavoriteJson());

                    Task.Run(() =>
                    {
                        try
                        {
                            // `.Result` blocks this pool thread until the lookup finishes. The
                            // slug of the selected protocol picks which fastest location is
                            // requested.
                            _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;

                            SetCountryCityFlag(new StatusModel()
                            {
                                Country = _countriesConnectViewModel.FastestLocation.CountrySlug,
                                City = _countriesConnectViewModel.FastestLocation.City.Name,
                                CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Disconnected
                            });
                        }
                        catch (Exception e)
                        {
                            // no recommended location (or none with a city): the fetching message and loader go
                            SetCountryCityFlag(new StatusModel { CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Disconnected });
                        }
                    });

                    Common.LoadFastestServer = false;
                }

                // A pending clock error is published in place of the survey, so only one of the
                // two is shown.
                if (!(Common.UtcError is null))
                {
                    await _events.PublishOnUIThreadAsync(Common.UtcError);
                }
                else
                {
                    ShowAppSurvey();
                }

                // The base activation runs after the banners and is skipped if anything above
                // throws.
                base.OnActivate();
            }
            catch (Exception e)
            {
            }

            try
            {

                // The ten-second delay restarts on every activation. The flag is set on the UI
                // thread because it raises a property change for the bound view. Any failure here
                // is ignored.
                await Task.Delay(TimeSpan.FromSeconds(10));
                Execute.OnUIThread(() =>
                {
                    IsUIReady = true;
                });
            }
            catch
            {
            }


        }
        /// <summary>
        /// Asks the shell, through an OnLoginAttemptMessage, to open its menu.
        /// </summary>
        public async void OpenButton()
        {
            await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { OpenMenu = true });
        }
        /// <summary>
        /// Builds a connected StatusModel from the location the service reports. Every field read
        /// uses ?., so a null location gives empty country, city, flag and IP. The method also
        /// marks the origin as quick connect and records the dialed protocol slug. The status, flag
        /// and favorite icon are pushed only if AtomModel.IsConnected holds afterwards, and that
        /// check runs even when the lookup threw.
        /// </summary>
        public void GetConnectedLocation()
        {
            var statusModel = new StatusModel
            {
                StatusString = Resources.ConnectionStatusConnected,
                CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connected,
                IsFromReconnectOnLaunch = true
            };
            try
            {
                AtomModel.connectingFrom = ConnectingFrom.Quickconnect;
                LocationModel location = _atomService.GetConnectedLocation();
                statusModel.Country = location?.Name;

                statusModel.City = location?.City?.Name;

                statusModel.Flag = location?.Flag;
                statusModel.Ip = location?.Ip;

                AtomModel.DialedProtocol = Common.UserSettings?.SelectedProtocol?.ProtocolSlug;
            }
            catch (Exception e)
            {
            }

            if (AtomModel.IsConnected)
            {
                SetCountryCityFlag(statusModel);
                SetFavoriteIcon(statusModel);
                _connectionStatusViewModel.StatusHandling(statusModel);
            }
        }

        /// <summary>
        /// Sets the submitted flag, then starts a five-second (5000 ms) timer whose handler clears
        /// the flag, so the thank-you label shows for about five seconds. SessionRatedType goes
        /// back to None at once, while Common.LocationRatedType keeps the rating.
        /// </summary>
        private void initializeThankyouTexttimer()
        {
            try
            {

                ConnectionStatus.ShowSessionRatingSubmittedTimerStarted = true;
                PostSessionFeedbackThankyouLabelTimer = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
                PostSessionFeedbackThankyouLabelTimer.Elapsed += PostSessionFeedbackThankyouLabelTimer_Elapsed;
                PostSessionFeedbackThankyouLabelTimer.Start();

                SessionRatedType = RatedType.None;
            }
            catch (Exception e)
            {

            }
        }

        private void PostSessionFeedbackThankyouLabelTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // the timer that fired, also when a second rating has put a newer one in PostSessionFeedbackThankyouLabelTimer
            ((System.Timers.Timer)sender).Dispose();
            // Clearing the flag hides the thank-you label. This handler runs on a pool thread, not
            // the UI thread.
            ConnectionStatus.ShowSessionRatingSubmittedTimerStarted = false;
        }

        private void initializetimer()
        {
            // An eight-hour, auto-reset timer wired to SurveyContentCheckingTimer_Elapsed.
            SurveyContentCheckingTimer = new System.Timers.Timer(TimeSpan.FromHours(8).TotalMilliseconds);
            SurveyContentCheckingTimer.Elapsed += new System.Timers.ElapsedEventHandler(SurveyContentCheckingTimer_Elapsed);
            SurveyContentCheckingTimer.AutoReset = true;
            SurveyContentCheckingTimer.Start();
        }

        /// <summary>
        /// Creates the one-second graph timer in ConnectionStatus and wires its tick, but does not
        /// start it; Cancel stops it. Because of the null check, repeated calls leave a single
        /// timer with a single handler.
        /// </summary>
        private void initializeDurationtimer()
        {
            try
            {
                if (ConnectionStatus.Graph_Timer == null)
                {
                    // 1000 ms interval, so each tick adds one second to the displayed duration.
                    ConnectionStatus.Graph_Timer = new System.Timers.Timer(1000);
                    ConnectionStatus.Graph_Timer.Elapsed += new System.Timers.ElapsedEventHandler(Graph_Timer_Tick);
                    ConnectionStatus.Graph_Timer.AutoReset = true;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer. Exceptions are discarded so the
        /// timer keeps ticking.
        /// </summary>
        private void Graph_Timer_Tick(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                UpdateConnectedTime();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds one second per tick and carries into the larger units. For example, 0 h 59 m 59 s
        /// plus one tick makes seconds 60, which resets to 0 and raises minutes to 60. That resets
        /// to 0 and raises hours to 1, giving "01:00:00". After 23:59:59, the next tick gives one
        /// day and shows the count, the Days text, then "00:00:00". Every unit is padded to two
        /// digits.
        /// </summary>
        private void UpdateConnectedTime()
        {
            try
            {
                ConnectedSeconds++;

                if (ConnectedSeconds >= 60)
                {
                    ConnectedSeconds = 0;
                    ConnectedMinutes++;
                }

                if (ConnectedMinutes >= 60)
                {
                    ConnectedSeconds = 0;
                    ConnectedMinutes = 0;
                    ConnectedHours++;
                }

                if (ConnectedHours >= 24)
                {
                    ConnectedSeconds = 0;
                    ConnectedMinutes = 0;
                    ConnectedHours = 0;
                    ConnectedDays++;
                }

                Duration = ConnectedDays >= 1 ? $"{ConnectedDays} {Resources.Days} {ConnectedHours:00}:{ConnectedMinutes:00}:{ConnectedSeconds:00}"
                                              : $"{ConnectedHours.ToString("00").ToString().Trim()}:{ConnectedMinutes.ToString("00").ToString().Trim()}:{ConnectedSeconds.ToString("00").ToString().Trim()}";

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Stops the timer that fired and puts a new eight-hour, auto-reset timer with this same
        /// handler in the field.
        /// </summary>
        private void SurveyContentCheckingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SurveyContentCheckingTimer.Stop();
            SurveyContentCheckingTimer = new System.Timers.Timer(TimeSpan.FromHours(8).TotalMilliseconds);
            SurveyContentCheckingTimer.Elapsed += new System.Timers.ElapsedEventHandler(SurveyContentCheckingTimer_Elapsed);
            SurveyContentCheckingTimer.AutoReset = true;
            SurveyContentCheckingTimer.Start();
        }

        /// <summary>
        /// Makes sure the duration timer exists. Then, if no VPN was up at launch and none is up
        /// now, it empties the saved server preferences and saves the settings, so
        /// OnChangeServerClick later finds no saved servers and does nothing.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            initializeDurationtimer();
            try
            {
                if (!_isLastConnectionWasConnected && !AtomModel.IsConnected)
                {
                    if (Common.UserSettings?.UserPreferenceServers?.Count > 0)
                    {
                        // Replaced by an empty list rather than null. The save call runs only when
                        // there was something to clear.
                        Common.UserSettings.UserPreferenceServers = new List<ServerPreference>();
                        Common.SaveSettings(true);
                    }
                }
            }
            catch
            {
            }

            base.OnViewLoaded(view);
        }

        public bool IsUIReady
        {
            get { return _IsUIReady; }
            set
            {

                // Notifies on every assignment, even when the value is unchanged.
                _IsUIReady = value;
                NotifyOfPropertyChange("IsUIReady");


            }
        }

        /// <summary>
        /// Marks the recent location as coming from the dashboard box, then hands it to the
        /// side-panel connect with the RecentLocation target. A null recent location is still
        /// passed on, and any exception is discarded.
        /// </summary>
        public void ConnectRecent()
        {
            try
            {
                if (ConnectionStatus.RecentlyConnected != null)
                {
                    ConnectionStatus.RecentlyConnected.IsFromDashboardRecentBox = true;
                }
                // With network analysis on, the speed-test ring is hidden before connecting, as
                // Connect and Cancel also do.
                if (AtomModel.IsEnableNetworkAnalysis)
                {
                    ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                }
                _countriesConnectViewModel.ConnectLocationFromSidePanel(ConnectionStatus.RecentlyConnected, ConnectedTo.RecentLocation);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Starts a connection only from the disconnected state; otherwise it does nothing.
        /// </summary>
        public void ConnectRecommended()
        {
            if (ConnectionStatus.IsDisconnected)
            {
                Connect();
            }
        }

        public async void ShowAppSurvey()
        {
            return;
        }
        /// <summary>
        /// One button with three meanings, chosen from ConnectionStatus: disconnected connects,
        /// connecting cancels, and any other state disconnects.
        /// </summary>
        public void ConnectButton()
        {
            if (ConnectionStatus.IsDisconnected)
            {
                Connect();
            }
            else if (ConnectionStatus.IsConnecting)
            {
                Cancel();
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it or catch its errors. Only accounts that have a
        /// subscription and are not expired, disabled, inactive or unpaid connect; every other
        /// account gets a dialog. Any exception in the try resets the flags on both AtomModel and
        /// ConnectionStatus to disconnected.
        /// </summary>
        public async void Connect(bool IsFromAutoConnectOnLaunch = false)
        {
            try
            {
                
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser && !Common.IsUnpaidUser)
                {
                    if (AtomModel.IsEnableNetworkAnalysis)
                    {
                        ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                    }

                    // connectedTo starts as the current value and is overwritten through the out
                    // parameter of the screen lookup below.
                    ConnectedTo connectedTo = AtomModel.ConnectedTo;
                    if (AtomModel.FastestLocation?.City != null)
                    {
                        SelectedInterfaceScreen selectedInterfaceScreen = _countriesConnectViewModel.GetSelectedInterfaceScreenForCity(AtomModel.FastestLocation.City, AtomModel.ConnectedTo, out connectedTo);

                        // When already connected or connecting, Common.ShouldStartCOC decides
                        // whether to go on. If it returns false, the method returns before any
                        // state has changed.
                        if (!AtomModel.IsDisconnected && !Common.ShouldStartCOC(AtomModel.FastestLocation.City.Name, ConnectingFrom.City, selectedInterfaceScreen, connectedTo))
                        {
                            return;
                        }

                        AtomModel.connectingFrom = ConnectingFrom.City;
                    }
                    else
                    {
                        // Used when the fastest location in AtomModel has no city. The lookup is
                        // done by country instead.
                        SelectedInterfaceScreen selectedInterfaceScreen = _countriesConnectViewModel.GetSelectedInterfaceScreenForCountry(AtomModel.FastestLocation?.Country, AtomModel.ConnectedTo, out connectedTo);

                        if (!AtomModel.IsDisconnected && !Common.ShouldStartCOC(AtomModel.FastestLocation.Name, ConnectingFrom.Country, selectedInterfaceScreen, connectedTo))
                        {
                            return;
                        }

                        AtomModel.connectingFrom = ConnectingFrom.Country;
                    }

                    // The start flag is set before the status is cleared and the banner removed.
                    AtomModel.StartConnecting = true;

                    ConnectionStatus.ClearStatus();

                    await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });

                    // The dashboard request is published from a pool thread. With
                    // ConfigureAwait(false), the code after this await may continue off the UI
                    // thread.
                    await Task.Run(async () =>
                    {
                        await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                    }).ConfigureAwait(false);

                    // An existing connection is dropped first. ConnectedTo is set to Disconnected
                    // before the service call, and false is passed where Disconnect passes true.
                    if (AtomModel.IsConnected)
                    {
                        AtomModel.ConnectedTo = ConnectedTo.Disconnected;
                        _atomService.Disconnect(false);
                    }

                    ConnectionStatus.CurrentStatus = Resources.ConnectionStatusConnecting;
                    ConnectionStatus.IsConnecting = true;
                    ConnectionStatus.Heading = string.Empty;

                    AtomModel.IsConnecting = true;
                    AtomModel.IsCancelled = false;
                    ConnectionStatus.ConnectedTo = ConnectedTo.None;
                    // Overwrites the City or Country origin set above, which only served the
                    // ShouldStartCOC check.
                    AtomModel.connectingFrom = ConnectingFrom.Quickconnect;
                    AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.Panel;
                    AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.QuickConnect;

                    // A connect triggered by auto-connect on launch is recorded as started by the
                    // system instead of by quick connect.
                    if (IsFromAutoConnectOnLaunch)
                    {
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.System;
                    }
                    // Chooses the target from _countriesConnectViewModel.FastestLocation. With a
                    // city, it dials ConnectCity by the city name. With a location but no city, it
                    // dials ConnectCountry by country slug, with the NAS identifier and rating
                    // flags. With no location, it falls back to the service's QuickConnect. The
                    // protocol is "Automatic" when automatic protocol is on, else the selected
                    // protocol's Name.
                    if (_countriesConnectViewModel.FastestLocation?.City != null)
                    {
                        
                        AtomModel.ConnectedTo = ConnectedTo.Fastest;
                        SetCountryCityFlag(new StatusModel()
                        {
                            Country = _countriesConnectViewModel.FastestLocation.CountrySlug,
                            City = _countriesConnectViewModel.FastestLocation.City.Name,
                            CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Disconnected
                        });
    
                        var protocol = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            protocol = "Automatic";
                        }
                        else
                        {
                            protocol = Common.UserSettings.SelectedProtocol.Name;
                        }
                        await _atomService.ConnectCity(_countriesConnectViewModel.FastestLocation.City.Name, protocol, Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled, "");
                    }
                    else if (_countriesConnectViewModel.FastestLocation != null)
                    {
                                               
                        AtomModel.ConnectedTo = ConnectedTo.Fastest;
                        SetCountryCityFlag(new StatusModel()
                        {
                            Country = _countriesConnectViewModel.FastestLocation.Name,
                            CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Disconnected
                        });
                        var protocol = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            protocol = "Automatic";
                        }
                        else
                        {
                            protocol = Common.UserSettings.SelectedProtocol.Name;
                        }
                        await _atomService.ConnectCountry(_countriesConnectViewModel.FastestLocation.CountrySlug, protocol, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, Common.UserSettings.IsLocalLanEnabled, _countriesConnectViewModel.FastestLocation.Country.NasIdentifier, _countriesConnectViewModel.FastestLocation.Country.GotThumbsUp, _countriesConnectViewModel.FastestLocation.Country.GotThumbsDown);
                    }
                    else
                    {
                        AtomModel.ConnectedTo = ConnectedTo.None;
                        var protocol = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            protocol = "Automatic";
                        }
                        else
                        {
                            protocol = Common.UserSettings.SelectedProtocol.Name;
                        }
                        // Not awaited, so Connect returns before the service finishes.
                        _atomService.QuickConnect(protocol, Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled);
                    }
                }
                else
                {
                    // Accounts that may not connect are checked in this order. An account that is
                    // expired and also has no subscription therefore gets the expired dialog.
                    if (Common.IsExpiredUser)
                    {
                        AtomModel.StartConnecting = true;
                        // The dialog is shown through the application dispatcher, so it runs on
                        // the UI thread even when Connect continues on another thread.
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            MessageBoxResponse response = MessageBoxResponse.Primary;

                            if (Common.IsGigaNews)
                            {
                                response = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                            }
                            else
                            {
                                response = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                            }

                            // The secondary button of the expired dialog asks the shell to switch
                            // accounts; the primary button does nothing more here.
                            if (response == MessageBoxResponse.Secondary)
                            {
                                await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                            }

                        });
                    }
                    else if (Common.IsUnpaidUser)
                    {
                        // An OK result, from the buy button, opens the pricing page in the
                        // browser; Cancel does nothing.
                        MessageBoxResult result = MessageBoxExtended.Show(Resources.UnpaidAccountMessage, Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Resources.GARVARENAlert, false, Resources.BuyNowButtonText, Resources.Cancel);
                        if (result == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.provider.example/pricing");
                        }
                    }
                    else if (Common.HasSubscription == false)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsDisabledUser)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            MessageBoxResult result = MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.ChatNow, Resources.NotNow);
                            if (result == MessageBoxResult.OK)
                            {
                                BrowserHelper.OpenBrowser("", "https://www.provider.example/");
                            }
                        });
                    }
                    else if (Common.IsInActiveUser)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            MessageBoxResult result = MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK, "");
                            if (result == MessageBoxResult.OK)
                            {
                                BrowserHelper.OpenBrowser("", "https://www.provider.example/");
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // A failure anywhere above resets every connection flag on both AtomModel and
                // ConnectionStatus, so the UI falls back to disconnected.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ShowCancelButton = false;
                ConnectionStatus.CurrentStatus = Resources.ConnectionStatusDisconnected;
                AtomModel.ConnectedTo = ConnectedTo.Disconnected;
                ConnectionStatus.ConnectedTo = ConnectedTo.Disconnected; ;
            }
        }

        /// <summary>
        /// Sets the UI to disconnecting before calling the service and keeps the previous
        /// ConnectedTo in LastConnectedTo. It then opens the feedback flyout and runs any pending
        /// automatic update. IsConnected and IsConnecting are cleared after the try, so they are
        /// reset even when something inside it fails.
        /// </summary>
        public async void Disconnect()
        {
            try
            {
                AtomModel.StartConnecting = false;
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.CurrentStatus = Resources.ConnectionStatusDisconnecting;
                ConnectionStatus.ClearStatus();


                AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                AtomModel.ConnectedTo = ConnectedTo.Disconnected;


                ConnectionStatus.ConnectedTo = ConnectedTo.Disconnected;

                // Passes true here, where Connect passes false when it drops an old connection
                // before dialing a new one.
                _atomService.Disconnect(true);

                ConnectionStatus.FeedbackFlyoutIsOpen = true;

                ShowAppSurvey();
                #region Auto Update
                // A pending automatic update runs only after the disconnect has been requested. A
                // forced update passes false. UpdateType is reset so the update does not run again
                // on the next disconnect.
                if (AtomModel.UpdateType == UpdateType.AUTO)
                {
                    if (AtomModel.IsUpdateForced)
                    {
                        await _updateViewModel.AutoUpdate(false);
                    }
                    else
                    {
                        await _updateViewModel.AutoUpdate();
                    }

                    AtomModel.UpdateType = UpdateType.None;
                }
                #endregion
            }
            catch (Exception e)
            {
                ConnectionStatus.CurrentStatus = Resources.ConnectionStatusDisconnected;
            }
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;


        }

        public bool IsFastestServer
        {
            get
            {
                return _isFastestServer;
            }
            set
            {
                _isFastestServer = value;
                NotifyOfPropertyChange("IsFastestServer");
            }
        }
        /// <summary>
        /// FastestServer and DedicatedServer are mutually exclusive toggles. Each flips its own
        /// flag and clears the other. For example, from fastest true and dedicated false,
        /// DedicatedServer gives false and true, and FastestServer then gives true and false.
        /// </summary>
        public void FastestServer()
        {
            IsFastestServer = !IsFastestServer;
            IsDedicatedServer = false;
            NotifyOfPropertyChange("IsDedicatedServer");
            NotifyOfPropertyChange("IsFastestServer");
        }
        public bool IsDedicatedServer
        {
            get
            {
                return _isDedicatedServer;
            }
            set
            {
                _isDedicatedServer = value;
                NotifyOfPropertyChange("IsDedicatedServer");
            }
        }
        public void DedicatedServer()
        {
            IsDedicatedServer = !IsDedicatedServer;
            IsFastestServer = false;
            NotifyOfPropertyChange("IsDedicatedServer");
            NotifyOfPropertyChange("IsFastestServer");
        }
        
        /// <summary>
        /// Stops the duration display. Then, if no cancel has run yet, it may ask for confirmation
        /// when IKS is enabled both in AtomModel and at the service, and disables IKS first. It
        /// marks the attempt cancelled, clears the server preferences, calls the service and waits
        /// two seconds. AtomModel.IsCancelled stops a second call from repeating these steps.
        /// </summary>
        public async void Cancel()
        {

            try
            {
                // The banner is cleared on a pool thread, and only when no app survey is pending.
                if (!AtomModel.ShowAppSurvey)
                {
                    Task.Run(async () =>
                    {
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                    });
                }
                ConnectionStatus.Duration = string.Empty;
                ConnectionStatus.Graph_Timer.Stop();

                AtomModel.StartConnecting = false;

                if (!AtomModel.IsCancelled)
                {
                    if (AtomModel.IsIksEnable && AtomModel.IsIksEnableAtAtom)
                    {
                        var confirmCancel = MessageBoxExtended.Show(Resources.IksCancelWarning, Resources.Warning, MessageBoxButton.YesNo, Resources.Warning, false, Resources.Yes, Resources.No);
                        // No, Cancel or a closed dialog (None) keeps the connection attempt. The
                        // return also skips the flag resets at the end of the method.
                        if ((confirmCancel == MessageBoxResult.No) || confirmCancel == MessageBoxResult.Cancel || confirmCancel == MessageBoxResult.None)
                        {
                            return;
                        }

                        _atomService.DisableIKS();
                        
                    }
                    ConnectionStatus.IsConnecting = false;
                    ConnectionStatus.IsConnected = false;
                    ConnectionStatus.CurrentStatus = Resources.ConnectionStatusCancelling;
                    ConnectionStatus.ClearStatus();

                    AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                    AtomModel.ConnectedTo = ConnectedTo.Disconnected;

                    ConnectionStatus.ConnectedTo = ConnectedTo.Disconnected;

                    AtomModel.IsCancelled = true;
                    // A new empty list discards the preferences, so OnChangeServerClick takes the
                    // list from the settings again next time.
                    AtomModel.UserPreferenceServers = new List<ServerPreference>();
                    _atomService.Cancel();
                    // Two seconds give the service time to stop. If it still reports connected or
                    // connecting, a full disconnect follows.
                    await Task.Delay(2000);
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        _atomService.Disconnect(true);
                    }

                    ShowAppSurvey();

                    // Recomputes the fastest location once the cancel has gone through.
                    _countriesConnectViewModel.ProcessFastestLocation();

                    if (AtomModel.IsEnableNetworkAnalysis)
                    {
                        ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                    }
                }
            }
            catch (Exception e)
            {

            }
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
        }

        /// <summary>
        /// True only while ConnectionStatus.IsSessionRate is false and the stored rating is
        /// ThumbsDown.
        /// </summary>
        public bool IsSessionRatedBadSeleted
        {
            get
            {
                return !ConnectionStatus.IsSessionRate && SessionRatedType == RatedType.ThumbsDown;
            }
        }

        private RatedType SessionRatedType { get; set; }
        /// <summary>
        /// Stores the rating here and in Common.LocationRatedType, and marks the session as rated
        /// so IsSessionRatedBadSeleted becomes false. It then starts the thank-you timer, which
        /// sets the local rating back to None.
        /// </summary>
        public void SessionThumbUp()
        {
            SessionRatedType = RatedType.ThumbsUp;
            Common.LocationRatedType = SessionRatedType;
            ConnectionStatus.IsSessionRate = true;
            NotifyOfPropertyChange(() => IsSessionRatedBadSeleted);
            initializeThankyouTexttimer();
        }
       
        /// <summary>
        /// Prefers the last connected country name; the city name is used only when the country
        /// name is blank. Matching ignores case. The result is null when neither name is set, no
        /// entry matches, or the list is null.
        /// </summary>
        private static LocationsBaseModel GetLastConnectedLocation()
        {
            LocationsBaseModel lastConnectedLocationModel = null;
            if (!string.IsNullOrWhiteSpace(AtomModel.LastConnectedCountryName))
            {
                lastConnectedLocationModel = AtomModel.Countries?.FirstOrDefault(x => x.Name.Equals(AtomModel.LastConnectedCountryName, StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrWhiteSpace(AtomModel.LastConnectedCityName))
            {
                lastConnectedLocationModel = AtomModel.Cities?.FirstOrDefault(x => x.Name.Equals(AtomModel.LastConnectedCityName, StringComparison.OrdinalIgnoreCase)); ;
            }

            return lastConnectedLocationModel;
        }
        /// <summary>
        /// A Yes or OK result publishes the request to show P2P locations; any other result does
        /// nothing.
        /// </summary>
        private async Task SwitchToP2PEnabledLocationsAction()
        {
            MessageBoxResult action = MessageBoxExtended.Show(Resources.P2PNotSupported, Resources.NotSupported, MessageBoxButton.YesNo, string.Empty, false, Resources.Proceed, Resources.OK);
            if (action == MessageBoxResult.Yes || action == MessageBoxResult.OK)
            {
                await _events.PublishOnUIThreadAsync(new ShowP2PLocations());
            }
        }
        /// <summary>
        /// Asks the shell to navigate to the countries screen. The ?. skips publishing when there
        /// is no aggregator.
        /// </summary>
        public void OnRecommendedLocationClick()
        {
           _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(CountriesConnectViewModel) });
        }
        

        /// <summary>
        /// Redials the last entry of the saved server preferences, and does nothing when the saved
        /// list is empty or null. It sets every connecting flag first. Country and quick-connect
        /// origins dial by country, City by city, each with the filters of the last connection; any
        /// other origin only gets the connecting state. Neither call is awaited.
        /// </summary>
        public void OnChangeServerClick()
        {
            if (Common.UserSettings.UserPreferenceServers?.Count > 0)
            {
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.IsConnecting = true;
                ConnectionStatus.Heading = string.Empty;
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = true;
                AtomModel.IsCancelled = false;
                ConnectionStatus.CurrentStatus = Resources.ConnectionStatusConnecting;
                ConnectionStatus.ClearStatus();

                // When AtomModel holds no list yet, it takes the saved list, and the connecting
                // origin comes from that list's first entry.
                if (AtomModel.UserPreferenceServers == null)
                {
                    AtomModel.UserPreferenceServers = Common.UserSettings.UserPreferenceServers;
                    AtomModel.connectingFrom = Common.UserSettings.UserPreferenceServers.FirstOrDefault().ConnectingFrom;
                }


                // The newest preference is taken as the last one. A null entry makes the ?. calls
                // pass a null slug and protocol.
                ServerPreference server = AtomModel.UserPreferenceServers.LastOrDefault();
                if (AtomModel.connectingFrom == ConnectingFrom.Country || AtomModel.connectingFrom == ConnectingFrom.Quickconnect)
                {
                    _atomService.ConnectCountry(server?.LocationSlug, server?.SelectedProtocol, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, Common.UserSettings.IsLocalLanEnabled, "", false, false, true, AtomModel.LastConnectionLocationFilters.IsObfFilter, null, AtomModel.LastConnectionLocationFilters.IsQRFilter, AtomModel.LastConnectionLocationFilters.IsP2PFilter);
                }
                else if (AtomModel.connectingFrom == ConnectingFrom.City)
                {
                    _atomService.ConnectCity(server?.LocationSlug, server?.SelectedProtocol, Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled, "", false, false, true, AtomModel.LastConnectionLocationFilters.IsObfFilter, null, AtomModel.LastConnectionLocationFilters.IsQRFilter, AtomModel.LastConnectionLocationFilters.IsP2PFilter);
                }
            }
        }

        /// <summary>
        /// When disconnected, toggles the favorite mark of the fastest location. Otherwise it flips
        /// ConnectionStatus.IsFavorite first and then marks the matching city or country. Names are
        /// compared with ==, so matching is case-sensitive.
        /// </summary>
        public void AddPendingFavoriteCountry()
        {
            if (AtomModel.IsDisconnected)//for recommended answers
            {
                _countriesConnectViewModel.MarkRemoveFastestFavorites(_countriesConnectViewModel.FastestLocation);
            }
            else
            {
                if (ConnectionStatus.IsFavorite)
                {
                    ConnectionStatus.IsFavorite = false;
                }
                else
                {
                    ConnectionStatus.IsFavorite = true;
                }

                string LocationName = "";

                if (AtomModel.connectingFrom == ConnectingFrom.Country || AtomModel.connectingFrom == ConnectingFrom.Quickconnect || AtomModel.connectingFrom == ConnectingFrom.City)
                {

                    // The name recorded after the connection wins; the name from before the
                    // connection is used only when the after name is empty.
                    if (!string.IsNullOrEmpty(AtomModel.AfterConnectionLocation))
                    {
                        LocationName = AtomModel.AfterConnectionLocation;
                    }
                    else
                    {
                        LocationName = AtomModel.BeforeConnectionLocation;
                    }

                }

                if (AtomModel.connectingFrom == ConnectingFrom.City)
                {
                    var UpdateFavCity = AtomModel.Cities.Where(x => x.Name == LocationName).FirstOrDefault();
                    _countriesConnectViewModel.MarkRemoveDashboardCityFavorites(UpdateFavCity);
                }

                else
                {
                    var UpdateFavCountry = AtomModel.Countries.Where(x => x.Name == LocationName).FirstOrDefault();
                    _countriesConnectViewModel.MarkRemoveDashboardFavorites(UpdateFavCountry);
                }
                
            }
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                // An unchanged value raises no notification.
                if (value.Equals(isOpen))
                {
                    return;
                }
                isOpen = value;
                NotifyOfPropertyChange(() => IsOpen);
            }
        }
        

        /// <summary>
        /// Toggles the connection-details flyout, the one OnInitialize added.
        /// </summary>
        public void ShowConnectionDetails()
        {
            ConnectionStatus.FlyoutIsOpen = !ConnectionStatus.FlyoutIsOpen;
        }



        public IPortForwardingDetailsService PFDetailsService { get; }
        public IDashboardNotificationsService DashboardNotifications { get; }

        /// <summary>
        /// Runs on a pool thread and updates the connection-details flyout found in
        /// FlyoutViewModels, so OnInitialize must have added it. It shows the ports loader, hides
        /// the speed loader when network analysis is off, and sets a Loading text only when the
        /// text is blank and no retry is offered. It then maps the service status to the text
        /// shown.
        /// </summary>
        public void GetPortForwardingDetails()
        {
            Task.Run(async () =>
            {
                FlyoutConnectionDetailsViewModel connectionDetailsViewModel = FlyoutViewModels.FirstOrDefault(x => x.GetType() == typeof(FlyoutConnectionDetailsViewModel)) as FlyoutConnectionDetailsViewModel;
                connectionDetailsViewModel.IsDisplayPortsLoader = true;
                if (!AtomModel.IsEnableNetworkAnalysis)
                {
                    connectionDetailsViewModel.IsDisplaySpeedMeasurmentLoader = false;
                }

                if (connectionDetailsViewModel.EnabledPortsText.IsStringNullorEmptyorWhitespace() && !connectionDetailsViewModel.IsPFRetryEnabled)
                {
                    connectionDetailsViewModel.EnabledPortsText = Resources.Loading + "...";
                }

                var pfDetails = await PFDetailsService.GetPortForwardingDetails();
                connectionDetailsViewModel.IsDisplayPortsLoader = false;
                connectionDetailsViewModel.PortForwardingDetailsStatus = pfDetails.Status;

                // Retry is turned off before the status is mapped; only the Failed branch can turn
                // it on again.
                connectionDetailsViewModel.IsPFRetryEnabled = false;

                // None and IneligibleAccount both show the None label, and DefinedPortsEnabled
                // shows the port list. Failed adds one to ConnectionStatus.PFFailedAttemtps. While
                // the count is below _MAX_PF_ATTEMPTS_COUNT, a retry is offered with empty text;
                // after that the failed label shows. For a limit of 3, the first two failures
                // offer a retry and the third shows the label.
                switch (pfDetails.Status)
                {
                    case PortForwardingDetailsStatus.None:
                        connectionDetailsViewModel.EnabledPortsText = Resources.NoneLabel;
                        break;

                    case PortForwardingDetailsStatus.IneligibleAccount:
                        connectionDetailsViewModel.EnabledPortsText = Resources.NoneLabel;
                        break;

                    case PortForwardingDetailsStatus.AllPortsEnabled:
                        connectionDetailsViewModel.EnabledPortsText = Resources.AllLabel;
                        break;

                    case PortForwardingDetailsStatus.DefinedPortsEnabled:
                        connectionDetailsViewModel.EnabledPortsText = pfDetails.PortNumbers;
                        break;

                    case PortForwardingDetailsStatus.Failed:

                        ConnectionStatus.PFFailedAttemtps++;

                        if (ConnectionStatus.PFFailedAttemtps < _MAX_PF_ATTEMPTS_COUNT)
                        {
                            connectionDetailsViewModel.IsPFRetryEnabled = true;
                            connectionDetailsViewModel.EnabledPortsText = string.Empty;
                        }
                        else
                        {
                            connectionDetailsViewModel.EnabledPortsText = Resources.FailedToLoadLabel;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Toggles the feedback flyout; Disconnect opens it directly.
        /// </summary>
        public void ShowFeedbackFlyout()
        {
            ConnectionStatus.FeedbackFlyoutIsOpen = !ConnectionStatus.FeedbackFlyoutIsOpen;
        }

        /// <summary>
        /// Builds the analytics properties for a click on the dashboard banner. Title, action,
        /// destination and CTA title come from the current NotificationModel, while type, clicked
        /// button and origin are fixed values.
        /// </summary>
        private Dictionary<string, object> GetMixpanelPropertiesForDashboardNotification()
        {
            var mixpanelPropertiesForDashboardNotification = new Dictionary<string, object>
            {
                { "type", "banner" },
                { "body", NotificationModel.Title },
                { "cta_clicked", "primary" }, //Remains Constant Enum value
                { "cta_primary_action", NotificationModel.Action },
                { "cta_primary_destination", NotificationModel.Destination },
                { "cta_primary_title", NotificationModel.CTATitle },
                { "origin", "local" } //Remains Constant Enum value
            };

            return mixpanelPropertiesForDashboardNotification;
        }

        /// <summary>
        /// Stores the analytics properties in Common before opening the notification's destination,
        /// with the DashboardNotification tag passed to BrowserHelper.
        /// </summary>
        public void OpenNotification()
        {
            Common.MixPanelPropertiesDictionary = GetMixpanelPropertiesForDashboardNotification();
            BrowserHelper.OpenBrowser("DashboardNotification", NotificationModel?.Destination);
        }

        /// <summary>
        /// Opens a fixed web page in the browser.
        /// </summary>
        public void RedirectToSpeedMeasurementURL()
        {
            BrowserHelper.OpenBrowser("", "https://www.google.com/");
        }
    }
}
