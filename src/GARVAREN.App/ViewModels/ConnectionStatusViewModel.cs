/*
 * Turns connection events from IAtomService into UI state: status text, location flag, byte
 * counters, the duration timer, the tray icon and tray menu, notifications, error banners and
 * dialogs. The constructor subscribes to three service events only once across all instances,
 * guarded by the static AtomModel.IsEventsRegister, and sends status and disconnect events to the
 * UI thread. StatusHandling checks UTB, then pause, then IP-only updates, and otherwise branches
 * on Disconnected, Connected or any other status. Each branch swaps which tray handler, connect or
 * disconnect, is attached to Common.eventHandler, and those handlers start a connect or a
 * disconnect. Most state is shared through the static AtomModel, Common and ConnectionStatus
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.UserControls;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using Newtonsoft.Json;
using GARVAREN.App.Properties;
using GARVAREN.Entity.Models.DTO;

namespace GARVAREN.App.ViewModels
{
    #region
    using Caliburn.Micro;

    #endregion

    /// <summary>
    /// Properties such as CurrentStatus, IsConnected, Flag and the byte counters assigned below are
    /// inherited from ConnectionStatus, and several are also reached statically as
    /// ConnectionStatus.X.
    /// </summary>
    public class ConnectionStatusViewModel : ConnectionStatus
    {
        #region Public Properties

        #endregion

        #region Properties

        private readonly IAtomService _atomService;
        private readonly IEventAggregator _events;
        /// <summary>
        /// Used only when a dedicated-IP session has to be killed after a connect that landed on a
        /// different IP.
        /// </summary>
        private IDialerToServerService _dialerToServerService;
        /// <summary>
        /// Runs a pending automatic update after a disconnect started from the tray.
        /// </summary>
        private UpdateViewModel _updateViewModel;
        /// <summary>
        /// Shares FastestLocation: the background refreshes in AddRecent and StatusHandling write
        /// it, and the tray connect handler reads it to choose between a city connect and a quick
        /// connect.
        /// </summary>
        private CountriesConnectViewModel _countriesConnectViewModel;
        private GARVAREN.Core.Interfaces.ILogger _logger;

        #endregion

        #region Constructor

        public ConnectionStatusViewModel(IDialerToServerService dialerToServerService, IAtomService atomService, IEventAggregator events, UpdateViewModel updateViewModel, CountriesConnectViewModel countriesConnectViewModel,GARVAREN.Core.Interfaces.ILogger logger)
        {
            this._atomService = atomService;
            this._events = events;
            this._updateViewModel = updateViewModel;
            this._dialerToServerService = dialerToServerService;
            this._countriesConnectViewModel = countriesConnectViewModel;
            _logger = logger;
            try
            {
                // Because the flag is static, only the first instance subscribes, and every
                // handler it attaches is bound to that instance, so later instances receive no
                // service events.
                if (!AtomModel.IsEventsRegister)
                {
                    // Status and disconnect events are sent to the UI thread because their
                    // handlers set bound properties and open dialogs.
                    this._atomService.StatusChanged += status => Execute.OnUIThread(() => this.StatusHandling(status));
                    this._atomService.DisconnectedOccured += model => Execute.OnUIThread(() => this.AddRecent(model));
                    // Attached directly with no dispatch, so ShowPacketTransmission runs on
                    // whatever thread raises the event.
                    this._atomService.PacketTransmitOccured += this.ShowPacketTransmission;

                    // The three handlers are attached before this call, so they are already in
                    // place when the service begins raising events.
                    this._atomService.RegisterEvents();

                    // The tray starts in its disconnected form, wired to connect; StatusHandling
                    // later swaps this handler for the disconnect one and back again.
                    Common.eventHandler += OnTrayContextMenuConnect_Click;

                    // Set only after every step above succeeds; if any step throws, the flag stays
                    // false and the next instance runs the whole registration again.
                    AtomModel.IsEventsRegister = true;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A reading of zero does not overwrite a counter, so each counter keeps its last positive
        /// value. Example: BytesRecieved 0 and BytesSent 512 updates only BytesSent and
        /// MeasureUnitSent. Each value is copied together with its unit.
        /// </summary>
        public void ShowPacketTransmission(StatusModel model)
        {
            try
            {
                if (model.BytesRecieved > 0)
                {
                    BytesReceived = model.BytesRecieved;
                    MeasureUnitRcv = model.MeasureUnitRcv;
                }
                if (model.BytesSent > 0)
                {
                    BytesSent = model.BytesSent;
                    MeasureUnitSent = model.MeasureUnitSent;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread when the service reports a disconnect. It refreshes the fastest
        /// location in the background, records the session in the recent list along with any
        /// pending thumbs rating, and then clears the saved server preferences.
        /// </summary>
        public void AddRecent(AfterConnectionModel model)
        {
            try
            {
                // Started without being awaited, so the recent-list work below runs at once and
                // FastestLocation is filled in later.
                Task.Run(() =>
                {
                    try
                    {
                        var statusModel = new StatusModel
                        {
                            CurrentStatus = Entity.Enums.CurrentStatus.Disconnected,
                            Country = string.Empty,
                            Ip = string.Empty,
                            Flag = string.Empty,
                            IsFetchingFastestServer = true
                        };
                        // .Result blocks only the pool thread. If the lookup throws, the exception
                        // is dropped and the previous FastestLocation stays in place.
                        _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;
                    }
                    catch (Exception e)
                    {
                    }
                });
                


                // Dedicated connections and a null model are left out of the recent list. The
                // favorites cleanup after this block still runs in both cases.
                if (model != null && AtomModel.LocationsRecent != null && model.ConnectionType != ConnectingFrom.Dedicated)
                {
                    // A rating chosen during the session overrides the model's own flags. With
                    // RatedType.None the model's flags are kept as they arrived.
                    if (Common.LocationRatedType == RatedType.ThumbsUp)
                    {
                        model.GotThumbsUp = true;
                        model.GotThumbsDown = false;
                    }
                    else if (Common.LocationRatedType == RatedType.ThumbsDown)
                    {
                        model.GotThumbsUp = false;
                        model.GotThumbsDown = true;
                    }

                    // Country connections are recorded by country name. City connections are
                    // recorded only when City is not null, and any other connection type adds
                    // nothing to the list.
                    if (model.ConnectionType == ConnectingFrom.Country)
                    {
                        Common.AddRecentCountryToList(model.CountryName, model.NasIdentifier, model.GotThumbsUp, model.GotThumbsDown);
                    }
                    else if (model.ConnectionType == ConnectingFrom.City && model.City != null)
                    {
                        Common.AddRecentCityToList(model.City, model.NasIdentifier, model.GotThumbsUp, model.GotThumbsDown);
                    }

                    // Reset after use so that a rating applies to one session only.
                    Common.LocationRatedType = RatedType.None;
                    // Saved before RecentlyConnected is read, so the saved list and the shown
                    // entry match.
                    Common.SaveRecentLocation();

                    // FirstOrDefault gives null when the list is empty, which leaves
                    // RecentlyConnected empty.
                    ConnectionStatus.RecentlyConnected = AtomModel.LocationsRecent.FirstOrDefault();
                   
                }
                // Skipped if anything above throws, because it sits in the same try block.
                _countriesConnectViewModel.MarkRemoveFavoritesFromPendingList();

            }
            catch (Exception e)
            {

            }


            // In its own try block, so the preferences are cleared on every disconnect even if the
            // recent-list work failed.
            try
            {
                Common.UserSettings.UserPreferenceServers = new List<ServerPreference>();
                Common.SaveSettings();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread for every status event. An event with IsUTBOccured takes priority
        /// over IsPaused, and both take priority over normal handling. Because the method is async
        /// void, exceptions thrown after an await are caught only by the outer try.
        /// </summary>
        public async void StatusHandling(StatusModel currentStatus)
        {
          
            try
            {
                if (currentStatus.IsUTBOccured)
                {
                    var result = MessageBoxExtended.Show(Properties.Resources.UTBDialogDescription,
                        Properties.Resources.UTBDialogTitle, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert, isWarning: false,
                        okButtonText: Properties.Resources.UTBDialogReconnectButton, cancelButtonText: Properties.Resources.UTBDialogWaitButton,
                        isVerify: true);
                    // Only OK or Yes reconnects. Any other result, including closing the dialog,
                    // leaves the connection waiting.
                    if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                    {
                        _atomService.ReconnectAfterUTB();
                    }
                }
                else if (currentStatus.IsPaused)
                {
                    // This branch is reached only when IsPaused is true. The Connected branch
                    // later copies the flag back from the status, which can clear it.
                    IsPaused = currentStatus.IsPaused;
                }
                else
                {
                    if (AtomModel.connectingFrom == ConnectingFrom.Dedicated)
                    {
                        IsDedicated = true;
                    }
                    else
                    {
                        IsDedicated = false;
                    }

                    // An empty ServeIP keeps the previously stored server IP rather than clearing
                    // it.
                    if (!string.IsNullOrEmpty(currentStatus.ServeIP))
                    {
                        Common.ServerIp = currentStatus.ServeIP;
                    }

                    // A status marked IsIpUpdate refreshes only the location and the favorite icon
                    // in the else branch below, and skips every connect or disconnect transition.
                    if (!currentStatus.IsIpUpdate)
                    {
                        CurrentStatus = currentStatus.StatusString;
                        this.SetCountryCityFlag(currentStatus);

                        if (currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Disconnected)
                        {
                            IsConnecting = false;
                            IsConnected = false;
                            IsSessionRate = false;
                            Duration = string.Empty;
                            BytesReceived = 0;
                            BytesSent = 0;

                            // The byte baselines are reset together with the visible counters, so
                            // the next session counts from zero.
                            AtomModel.LastByteRecieved = 0;
                            AtomModel.LastByteSent = 0;
                            if (ConnectionStatus.Graph_Timer != null)
                            {
                                ConnectionStatus.Graph_Timer.Stop();
                            }

                          
                                // Removing both handlers before adding the connect one leaves one
                                // connect subscription. Removing a handler that is not attached
                                // has no effect, so this is safe to repeat on every Disconnected
                                // status.
                                Common.eventHandler -= OnTrayContextMenuDisconnect_Click;
                                Common.eventHandler -= OnTrayContextMenuConnect_Click;
                                Common.eventHandler += OnTrayContextMenuConnect_Click;
                                Common.RemoveMenuItem(Properties.Resources.ContextMenuItemDisconnect);
                                Common.AddConnectMenuItem(Properties.Resources.ContextMenuItemConnect);
                             
                            Common.TrayNameIcon("/GARVAREN.Common;component/assets/app_icon_disconnected.ico", Properties.Resources.AppTitle);

                            // The disconnect alert is suppressed for reconnect-on-launch events
                            // and while AtomModel.IsDisconnecting is set.
                            if (Common.UserSettings.ShowAlerts && !currentStatus.IsFromReconnectOnLaunch && !AtomModel.IsDisconnecting)
                            {
                                Common.Notification(Properties.Resources.AppTitle, Properties.Resources.NotificationVPNDisconnected);
                            }

                            if (Common.IsUserLoggedOut)
                            {
                                await _events.PublishOnUIThreadAsync(new OnLogoutAttemptMessage { ClearTrayIcon = true });
                            }

                            // A failure with IKS enabled skips the error banner, because the IKS
                            // branch further down shows its own dialog.
                            if (currentStatus.ErrorOccured && !currentStatus.IsIksEnable)
                            {
                                var generalError = Common.GetGeneralError(currentStatus.ErrorCode);
                                // A message ending in a colon gets the error code appended.
                                // Example: "Connection failed:" with code 1001 becomes "Connection
                                // failed: 1001".
                                if (generalError.Message.Trim().EndsWith(":"))
                                {
                                    generalError.Message = generalError.Message.Trim() + " " + currentStatus?.ErrorCode.ToString();
                                }

                                // A url action that has no URL becomes dismiss, and its button
                                // text is capitalised from the enum name: "dismiss" becomes
                                // "Dismiss".
                                if (generalError.Action.ToString() == Entity.Enums.Action.url.ToString() && string.IsNullOrEmpty(generalError.Url))
                                {
                                    generalError.Action = Entity.Enums.Action.dismiss.ToString();
                                    generalError.Cta = Entity.Enums.Action.dismiss.ToString().First().ToString().ToUpper() + Entity.Enums.Action.dismiss.ToString().Substring(1);
                                }

                                // Also stored in Common.UtcError, so the last error stays readable
                                // after it has been published.
                                Common.UtcError = new OnErrorMessage
                                {
                                    IsError = true,
                                    Heading = generalError.Title,
                                    Message = generalError.Message,
                                    ActionButtonUrl = generalError.Url,
                                    ActionButtonText = generalError.Cta,
                                    ShowCloseButton = true,
                                    BackgroundColor = "#FFD5D5",
                                    Action = generalError.Action,
                                    RetryAble = false,
                                    Code = generalError.Code
                                };
                                await _events.PublishOnUIThreadAsync(Common.UtcError);
                                Common.MixPanelPropertiesDictionary = currentStatus.MixPanelPropertiesDictionary;
                                // Refreshes the fastest location after a failure without awaiting
                                // it; any exception is dropped.
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;
                                    }
                                    catch (Exception e)
                                    {
                                    }
                                });
                            }
                            else
                            {
                                this.ShowSurveyMessage();
                            }

                            Heading = string.Empty;

                            // The IKS dialog resumes the connection on OK or Yes and redials on
                            // any other result. The dialog timer is stopped first in both cases.
                            if (currentStatus.IsIksEnable)
                            {
                                await Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    var result = MessageBoxExtended.Show(Properties.Resources.ResumeInternetMessage,
                                    Properties.Resources.UnabletoConnectHeading, MessageBoxButton.YesNo, Properties.Resources.UnabletoConnectHeading, isWarning: false,
                                    okButtonText: Properties.Resources.Resume, cancelButtonText: Properties.Resources.Reconnect, isVerify: true,
                                    IsIKSMessage:true);
                                    if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                                    {
                                        MessageBoxExtended.StopTimer();
                                        _atomService.DisableIKS();
                                    }
                                    else
                                    {
                                        MessageBoxExtended.StopTimer();
                                        _atomService.RedialFromIKS();
                                    }
                                });
                            }
                        }
                        else if (currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Connected)
                        {
                            // Cleared here and set again from StatusString further down, once the
                            // connected details have been filled in.
                            CurrentStatus = string.Empty;
                            // Incremented on every Connected status, including those from
                            // reconnect-on-launch.
                            Common.UserSettings.NumberOfSessions++;

                            IsPaused = currentStatus.IsPaused;
                            IsConnecting = false;
                            IsConnected = true;
                            // Falls back from DisplayCity to City to Country. Example: an empty
                            // DisplayCity with City "Paris" gives "Paris".
                            ConnectedCountry = !string.IsNullOrEmpty(DisplayCity) ? DisplayCity
                                : !string.IsNullOrEmpty(City) ? City : Country;
                            this.SetFavoriteIcon(currentStatus);
                            // DoAchieved is read here, before it is refreshed from the settings
                            // further down, so the rating text reflects the value from the
                            // previous status.
                            if (DoAchieved == 1)
                            {
                                RatingText = Properties.Resources.ConnectionFeedbackText;
                            }
                            else
                            {
                                RatingText = Properties.Resources.RatingText;
                            }

                            // A new connection starts the duration from zero. A reconnect on
                            // launch restores the elapsed time and protocol from the saved
                            // background details.
                            if (!currentStatus.IsFromReconnectOnLaunch)
                            {
                                this.startDurationtimer();

                                // Closes any open dialog, such as a UTB or IKS prompt, once the
                                // connection is up.
                                await Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    try
                                    {
                                        MessageBoxExtended.closebox();
                                    }
                                    catch
                                    {
                                    }
                                   
                                });

                                _logger.Info("Protocol Slug 3:"+ AtomModel.DialedProtocolForConnectionDetails,null);
                                SelectedProtocol = AtomModel.DialedProtocolForConnectionDetails;
                                // Shown as the literal strings "Enabled" and "Disabled", not
                                // resource text.
                                Obfuscation = AtomModel.IsObfuscatedServer ? "Enabled" : "Disabled";
                            }
                            else
                            {
                                // Awaited first because ContinueConnectedTime and the two lines
                                // after it read Common.bgVpnModel.
                                await Common.ReadBgVpnDetails();
                                this.ContinueConnectedTime();
                                SelectedProtocol = Common.bgVpnModel.ConnectedProtocol;
                                Obfuscation = Common.bgVpnModel.Obfuscation;
                            }
                            // Mirrors the disconnected branch: exactly one disconnect handler
                            // stays attached to the tray, and the menu item is swapped to match.
                            Common.eventHandler -= OnTrayContextMenuConnect_Click;
                            Common.eventHandler -= OnTrayContextMenuDisconnect_Click;
                            Common.eventHandler += OnTrayContextMenuDisconnect_Click;
                            Common.RemoveMenuItem(Properties.Resources.ContextMenuItemConnect);
                            Common.AddConnectMenuItem(Properties.Resources.ContextMenuItemDisconnect);
                            Common.TrayNameIcon("/GARVAREN.Common;component/assets/app_icon_connected.ico", Properties.Resources.AppTitle);

                            if (Common.UserSettings.ShowAlerts && !currentStatus.IsFromReconnectOnLaunch)
                            {
                                Common.Notification(Properties.Resources.AppTitle, Properties.Resources.NotificationVPNConnected);
                            }

                            // QuickConnect and CLI sessions are added to the recent list here, by
                            // country and with an empty identifier.
                            if (AtomModel.ConnectedTo == ConnectedTo.QuickConnect || AtomModel.ConnectedTo == ConnectedTo.CLI)
                            {
                                Common.AddRecentCountryToList(currentStatus.Country, "");
                                Common.SaveRecentLocation();
                                ConnectionStatus.RecentlyConnected = AtomModel.LocationsRecent.FirstOrDefault();
                            }
                          

                            this.ShowSurveyMessage();

                            if (!string.IsNullOrEmpty(Country))
                            {
                                Heading = Properties.Resources.HeadingCurrentLocation;
                            }
                            else
                            {
                                Heading = string.Empty;
                            }

                            DoAchieved = Common.UserSettings.IsDoAchieved;
                            IKSEnabled = AtomModel.IsIksEnable ? Properties.Resources.ON : Properties.Resources.OFF;
                            IsQuantumResistantServer = AtomModel.IsQuantumResistantServer ? Properties.Resources.Enabled : Properties.Resources.Disabled;
                            SplitEnabled = AtomModel.IsSplitEnable ? Properties.Resources.ON : Properties.Resources.OFF;
                            CurrentStatus = currentStatus.StatusString;
                            this.ShowLoader(false);

                            try
                            {
                                // The preferences are replaced with a new list, not merged, and
                                // saved at once. AddRecent clears them again on disconnect.
                                if (AtomModel.UserPreferenceServers != null)
                                {
                                    Common.UserSettings.UserPreferenceServers = new List<ServerPreference>();
                                    foreach (var preferenceServer in AtomModel.UserPreferenceServers)
                                    {
                                        Common.UserSettings.UserPreferenceServers.Add(preferenceServer);
                                    }
                                    Common.SaveSettings();
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Any status other than Disconnected or Connected counts as in
                            // progress.
                            IsConnecting = true;
                            IsConnected = false;
                            Common.TrayNameIcon("/GARVAREN.Common;component/assets/app_icon_connecting.ico", Properties.Resources.AppTitle);

                            // Copies whether the service currently allows cancelling into the
                            // shared status.
                            ConnectionStatus.Atomstatus = AtomModel.ShowCancelButton;
                            if (AtomModel.IsEnableNetworkAnalysis)
                            {
                                ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                            }

                            Duration = string.Empty;
                            BytesReceived = 0;
                            BytesSent = 0;
                            // A leftover city name is cleared unless the connection is being made
                            // from a city.
                            if (AtomModel.connectingFrom != ConnectingFrom.City)
                            {
                                DisplayCity = string.Empty;
                                IsNotCity = true;
                            }
                            // The flag is cleared only when no country is known yet, so a flag set
                            // beforehand, such as the tray preview, stays visible while
                            // connecting.
                            if (string.IsNullOrEmpty(Country))
                            {
                                Flag = string.Empty;
                                FlagBorder = 0;
                            }

                            // Publishing IsError = false hides the current banner before the
                            // survey is shown.
                            if (AtomModel.ShowAppSurvey && Common.AppSurvey != null)
                            {
                                Task.Run(async () =>
                                {
                                    await _events.PublishOnUIThreadAsync(new OnErrorMessage
                                    {
                                        IsError = false
                                    });
                                });
                            }

                            // A kill-session dialog still open from an earlier connection is
                            // closed, and its busy flag is reset.
                            if (Common.KillMessageBoxIsBusy)
                            {
                                await Application.Current.Dispatcher.InvokeAsync(async () =>
                                {
                                    try
                                    {
                                        Common.KillMessageBoxIsBusy = false;
                                        MessageBoxExtended.closebox();
                                    }
                                    catch (Exception e)
                                    {
                                        // ignored
                                    }
                                });
                            }

                            if (FlyoutIsOpen)
                            {

                                FlyoutIsOpen = false;
                            }

                            this.ShowLoader(false);
                        }

                        // The no-internet warning appears only while connecting, with the internet
                        // down and the Home tab active. Otherwise the banner is cleared, except
                        // when a survey is pending or this status carries an error, so an error
                        // banner published above stays on screen.
                        if (AtomModel.IsConnecting && AtomModel.IsInternetDown && AtomModel.ActiveTab == TabScreen.Home)
                        {
                            Task.Run(async () =>
                            {
                                await _events.PublishOnUIThreadAsync(new OnErrorMessage
                                {
                                    IsError = true,
                                    Heading = Properties.Resources.Warning + " ",
                                    Message = Properties.Resources.NoInternetConnection,
                                    BackgroundColor = "#FFEDBF",
                                    ShowCloseButton = true
                                });
                            });
                        }
                        else if (!AtomModel.ShowAppSurvey && !currentStatus.ErrorOccured)
                        {
                            Task.Run(async () =>
                            {
                                await _events.PublishOnUIThreadAsync(new OnErrorMessage
                                {
                                    IsError = false
                                });
                            });
                        }
                    }
                    else
                    {
                        this.SetCountryCityFlag(currentStatus);
                        this.SetFavoriteIcon(currentStatus);
                    }


                    // Any status other than Connected re-arms the dedicated-IP check, so it runs
                    // once for each new connection.
                    if (currentStatus.CurrentStatus != Entity.Enums.CurrentStatus.Connected)
                    {
                        Common.IsRunDedicatedIpFlow = true;
                    }

                    // Arriving on a dedicated IP other than the profile's offers to kill the other
                    // session. Yes calls the server with Common.ServerIp and counts only
                    // response_code 200 as success. After any other answer KillMessageBoxIsBusy
                    // stays true until a later status resets it.
                    if (AtomModel.connectingFrom == ConnectingFrom.Dedicated &&
                        currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Connected &&
                        currentStatus.Ip != null && Common.IsRunDedicatedIpFlow)
                    {
                        // Disarmed before the dialog opens, so repeated Connected events do not
                        // show it again.
                        Common.IsRunDedicatedIpFlow = false;
                        if (currentStatus.Ip != AtomModel.Profile.body.DedicatedIpDetail.ip && !Common.KillMessageBoxIsBusy )
                        {
                            await Application.Current.Dispatcher.InvokeAsync(async () =>
                            {
                                Common.KillMessageBoxIsBusy = true;
                                if (MessageBoxExtended.Show(Properties.Resources.KillSessionMessage,
                                        Properties.Resources.KillSessionMessageTitle,
                                        MessageBoxButton.YesNo, Properties.Resources.KillSessionMessageTitle,
                                        isWarning: false, okButtonText: Properties.Resources.Yes,
                                        cancelButtonText: Properties.Resources.No, isVerify: true) ==
                                    MessageBoxResult.Yes)
                                {
                                    this.ShowLoader(true);
                                    Common.KillMessageBoxIsBusy = false;
                                    try
                                    {
                                        DedicatedIP deviceSessionResp =
                                            await _dialerToServerService.KillDedicatedIpSession(
                                                Common.ServerIp);
                                        if (deviceSessionResp != null && deviceSessionResp.header != null &&
                                            deviceSessionResp.header.response_code == 200)
                                        {
                                            Common.KillMessageBoxIsBusy = false;
                                        }
                                        else
                                        {
                                            try
                                            {
                                                ShowLoader(false);
                                                MessageBoxExtended.Show(
                                                    Properties.Resources.SomethingWentWrongKillDedicatedIp,
                                                    Properties.Resources.MessageBoxAlertCaption, MessageBoxButton.OK,
                                                    Properties.Resources.MessageBoxAlertCaption, isWarning: false, okButtonText: Properties.Resources.OK,
                                                    isVerify: true);
                                            }
                                            catch (Exception ex)
                                            {
                                                // ignored
                                            }
                                            Common.KillMessageBoxIsBusy = false;
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Common.KillMessageBoxIsBusy = false;
                                        ShowLoader(false);
                                        MessageBoxExtended.Show(Properties.Resources.NetworkError, Properties.Resources.MessageBoxAlertCaption,
                                            MessageBoxButton.OK, Properties.Resources.MessageBoxAlertCaption, isWarning: false, okButtonText: Properties.Resources.OK, isVerify: true);
                                    }
                                }
                            });
                        }
                        else if (currentStatus.Ip == AtomModel.Profile.body.DedicatedIpDetail.ip && Common.KillMessageBoxIsBusy)
                        {
                            ShowLoader(false);
                            await Application.Current.Dispatcher.InvokeAsync((async () =>
                            {
                                try
                                {
                                    Common.KillMessageBoxIsBusy = false;
                                    MessageBoxExtended.closebox();

                                }
                                catch (Exception e)
                                {

                                }
                               

                            }));
                        }

                        
                    }
                }
            }
            catch (Exception e)
            {
            }
            
        }

        /// <summary>
        /// The event is published from a pool thread and not awaited, so the loader may change
        /// after this method returns. OnFav carries the show flag.
        /// </summary>
        private void ShowLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowLoader
                {
                    OnFav = show
                });
            });
        }

        /// <summary>
        /// Called before the duration timer restarts, so a new session counts up from zero.
        /// </summary>
        public void ResetConnectedTime()
        {
            ConnectedSeconds = 0;
            ConnectedMinutes = 0;
            ConnectedHours = 0;
            ConnectedDays = 0;
        }

        /// <summary>
        /// The stored ConnectedTime is compared with UtcNow, so it must be a UTC value. Each field
        /// takes one TimeSpan component, not a total. Example: an elapsed 1 day 2:03:04 sets Days
        /// 1, Hours 2, Minutes 3, Seconds 4.
        /// </summary>
        public void ContinueConnectedTime()
        {
            DateTime origionalDateTime = Common.bgVpnModel.ConnectedTime;
            DateTime nowDate = DateTime.UtcNow;
            ConnectedSeconds = nowDate.Subtract(origionalDateTime).Seconds;
            ConnectedMinutes = nowDate.Subtract(origionalDateTime).Minutes;
            ConnectedHours = nowDate.Subtract(origionalDateTime).Hours;
            ConnectedDays = nowDate.Subtract(origionalDateTime).Days;
            // The null-conditional calls let this run before a timer exists, and stopping before
            // starting restarts a timer that is already running.
            ConnectionStatus.Graph_Timer?.Stop();
            ConnectionStatus.Graph_Timer?.Start();
        }

        /// <summary>
        /// There is no null check on the timer. If it is null, the exception is caught after the
        /// counters have been reset, and the timer is not started.
        /// </summary>
        private void startDurationtimer()
        {
            try
            {
                this.ResetConnectedTime();
                ConnectionStatus.Graph_Timer.Stop();
                ConnectionStatus.Graph_Timer.Start();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Handles the tray Connect item. It closes every window except the one at index 0, then,
        /// only when disconnected and the account is in good standing, connects to the fastest
        /// location if one is known or quick-connects otherwise.
        /// </summary>
        private async void OnTrayContextMenuConnect_Click(object sender, EventArgs e)
        {
          
            try
            {
               
                WindowCollection wins = Application.Current.Windows;
                if (wins != null && wins.Count > 1)
                {
                    for (int i = wins.Count - 1; i > 0; i--)
                    {

                        wins[i].Close();
                    }
                }
                if (AtomModel.IsDisconnected)
                {
                    // The account checks are tried in order: no subscription, unpaid, expired,
                    // disabled, inactive. Only the first match shows its message, so an expired
                    // account with no subscription gets the subscription message.
                    if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser &&
                        !Common.IsInActiveUser && !Common.IsUnpaidUser)
                    {
                        await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                        ConnectionStatus.ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                        ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusConnecting;
                        ConnectionStatus.IsConnecting = true;
                        ConnectionStatus.Heading = string.Empty;
                        // AtomModel.IsConnecting guards against starting a second connect; when it
                        // is already set, only the already-connecting message is shown.
                        if (!AtomModel.IsConnecting)
                        {
                            AtomModel.IsConnecting = true;
                            AtomModel.IsCancelled = false;
                            ConnectionStatus.ConnectedTo = ConnectedTo.QuickConnect;
                            AtomModel.connectingFrom = Entity.Enums.ConnectingFrom.City;
                            AtomModel.selectedInterfaceScreen = Entity.Enums.SelectedInterfaceScreen.Dashboard;
                            AtomModel.connectionInitiatedBy = Entity.Enums.ConnectionInitiatedBy.Tray;
                            if (_countriesConnectViewModel.FastestLocation != null)
                            {
                                AtomModel.ConnectedTo = ConnectedTo.Fastest;
                                // Passes a Disconnected status so that only the flag and location
                                // are previewed; no connected state is applied.
                                this.SetCountryCityFlag(new StatusModel { Country = _countriesConnectViewModel.FastestLocation.CountrySlug, City = _countriesConnectViewModel.FastestLocation.City.Name ,CurrentStatus=Entity.Enums.CurrentStatus.Disconnected});
                                string protocol = string.Empty;
                                // The protocol is sent by name, or as "Automatic" when automatic
                                // selection is on. The fastest-location and quick-connect paths
                                // both choose it the same way.
                                if (Common.UserSettings.IsAutomaticProtocol)
                                {
                                    protocol = "Automatic";
                                }
                                else
                                {
                                    protocol = Common.UserSettings.SelectedProtocol.Name;
                                }

                                // Awaited, while QuickConnect below is not, so only errors from
                                // the city connect reach the catch block.
                                await _atomService.ConnectCity(_countriesConnectViewModel.FastestLocation.City.Name,
                                    protocol,
                                    Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled);
                            }
                            else
                            {
                                AtomModel.ConnectedTo = ConnectedTo.QuickConnect;
                                string protocol = string.Empty;
                                if (Common.UserSettings.IsAutomaticProtocol)
                                {
                                    protocol = "Automatic";
                                }
                                else
                                {
                                    protocol = Common.UserSettings.SelectedProtocol.Name;
                                }

                                _atomService.QuickConnect(protocol,
                                    Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled);
                            }

                        }
                        else
                        {
                            MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, isWarning: false, okButtonText: Properties.Resources.OK, isVerify: true);
                        }
                    }
                    else if (!Common.HasSubscription)
                    {
                        this.ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsUnpaidUser)
                    {

                        var message = MessageBoxExtended.Show(
                            Properties.Resources.UnpaidAccountMessage,
                            Properties.Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Properties.Resources.GARVARENAlert,
                            isWarning: false, okButtonText: Properties.Resources.BuyNowButtonText, cancelButtonText: Properties.Resources.Cancel,isVerify:true);

                        if (message == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.provider.example/pricing", true);
                        }
                    }
                    else if (Common.IsExpiredUser)
                    {
                        // Defaults to Primary, so only a Secondary answer from either dialog opens
                        // the switch-account request.
                        var message = MessageBoxResponse.Primary;
                        if (Common.IsGigaNews)
                        {
                            message = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                        }
                        else
                        {
                            message = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                        }

                        if (message == MessageBoxResponse.Secondary)
                        {
                            await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                        }
                    }
                    else if (Common.IsDisabledUser)
                    {

                        var message = MessageBoxExtended.Show(
                            Properties.Resources.AccountDisabledMessage,
                            Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert,
                            isWarning: false, okButtonText: Properties.Resources.ChatNow, cancelButtonText: Properties.Resources.NotNow,isVerify:true);

                        if (message == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.provider.example/", true);
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        var message = MessageBoxExtended.Show(
                            Properties.Resources.AccountInActiveMessage,
                            Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.GARVARENAlert,
                            isWarning: false, okButtonText: Properties.Resources.OK, isVerify: true);
                        if (message == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.provider.example/", true);
                        }
                    }
                }
                else
                {
                    // Also shown when the state is connected, not only while a connect is in
                    // progress.
                    MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, isWarning: false, okButtonText: Properties.Resources.OK, isVerify: true);
                }
            }
            catch(Exception ex)
            {
                // Any failure leaves the shared status showing neither connecting nor connected.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
            }
            
        }

        /// <summary>
        /// Handles the tray Disconnect item: it closes the first open MessageBoxExtended window,
        /// clears the shared status, asks the service to disconnect, then runs a pending automatic
        /// update.
        /// </summary>
        private async void OnTrayContextMenuDisconnect_Click(object sender, EventArgs e)
        {
            try
            {
                var item = Application.Current.Windows.OfType<MessageBoxExtended>().FirstOrDefault();
                if (item != null)
                    item.Close();
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusDisconnecting;
                ConnectionStatus.ClearStatus();
                _atomService.Disconnect();
                this.ShowSurveyMessage();

                // A forced update passes false and any other update passes true. UpdateType is
                // then reset so the update runs only once.
                if (AtomModel.UpdateType == UpdateType.AUTO)
                {
                    if (AtomModel.IsUpdateForced)
                    {
                        await _updateViewModel.AutoUpdate(false);
                    }
                    else
                    {
                        await _updateViewModel.AutoUpdate(true);
                    }
                    AtomModel.UpdateType = UpdateType.None;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ShowSurveyMessage()
        {
        }

        #endregion Methods
    }
}
