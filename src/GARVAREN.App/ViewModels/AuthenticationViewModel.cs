/*
 * Runs the sign-in screen. A login from the form starts an authorization request, and the grant
 * code that comes back through an application event or an aggregator message is exchanged for
 * tokens. The code then fetches the user profile, settles on one VPN username and finishes by
 * filling the shared AtomModel and Common state. When the view loads, it first tries to restore a
 * cached token so a returning user is signed in without the form. A 30-second DispatcherTimer
 * bounds the wait for a code, and the _shouldLoginRequestProcessed flag lets only one incoming
 * code through until login is requested again or the token is cleared. Failures in the start-up
 * and code-exchange paths become coded message boxes and end with the cached token cleared.
 */
using Caliburn.Micro;
using GARVAREN.App.Extension;
using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Core.Exceptions;
using GARVAREN.Core.Interfaces;
using GARVAREN.Core.Models;
using GARVAREN.Descifrar;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Inherits ConnectionStatus, whose static ClearStatus and DoAchieved it uses. Receives
    /// OnLoginWithGrantCodeRequest messages through Handle once the constructor has subscribed it
    /// to the aggregator.
    /// </summary>
    public class AuthenticationViewModel : ConnectionStatus,
        IHandle<OnLoginWithGrantCodeRequest>
    {
        #region Fields

        private IDialerToServerService _dialerToServerService;
        private IAtomService _atomService;
        private IEventAggregator _events;
        private IMigrationService _migrationService;
        private UpdateViewModel _updateViewModel;
        private BackgroundWorker _backgroundWorker;
        private IFactory _authFactory;
        static ILogger _Logger;
        /// <summary>
        /// Resolved from the IoC container on first use and then kept in the static field, so all
        /// instances share one logger.
        /// </summary>
        public static ILogger Logger => _Logger ?? (_Logger = IoC.Get<ILogger>());
        IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Prefilled from saved settings only when RememberMe is on; otherwise the form starts with
        /// an empty username.
        /// </summary>
        private string _username = Properties.Settings.Default.RememberMe ? Properties.Settings.Default.Username : string.Empty;
        private DispatcherTimer? dispatcherTimer;
        /// <summary>
        /// Counts ticks of the login timer since the last attempt started. It is 0 before the first
        /// tick and 1 after it, and the second tick resets it to 0.
        /// </summary>
        private int ViaTimerCount = 0;
        private string _password;
        private bool _isLoading;
        private string _message;
        private bool _isError;
        /// <summary>
        /// Gate for App_OnNewAuthCodeRecieved: true means the next grant code will be acted on.
        /// AuthLogin, Handle and ClearTokenFromCache set it to true. It is cleared as soon as one
        /// code is taken, so further codes arriving during an exchange are dropped.
        /// </summary>
        bool _shouldLoginRequestProcessed;
        private bool _rememberMe = Properties.Settings.Default.RememberMe;
        /// <summary>
        /// Holds the code being exchanged while GenerateToken runs. A non-null value makes
        /// OnViewLoaded skip its start-up work, and GenerateToken's finally block sets it back to
        /// null.
        /// </summary>
        private string _grantCode;
        /// <summary>
        /// Records where the user details came from along each path: the form, a code message, a
        /// cached session or a token swap.
        /// </summary>
        private FetchUserDetailsSource _fetchUserDetailsSource;
        private FetchUserDetailsAction? _fetchUserDetailsAction = null;
        private MigrationMethod _migrationMethod;

        #endregion

        #region Constructor

        public AuthenticationViewModel(IEventAggregator events, IDialerToServerService dialerToServerService, IAtomService atomService, 
UpdateViewModel updateViewModel, BackgroundWorker backgroundWorker, ISettingsProvider settingsProvider, IMigrationService migrationService,
            IFactory authFactory)
        {
            _dialerToServerService = dialerToServerService;
            _events = events;
            // This subscription is what routes OnLoginWithGrantCodeRequest messages to Handle.
            _events.Subscribe(this);
            _atomService = atomService;
            _updateViewModel = updateViewModel;
            _backgroundWorker = backgroundWorker;
            Settings = settingsProvider;
            _authFactory = authFactory;
            _migrationService = migrationService;
            MessageBoxExtended.EventAggregator = _events;
            // Codes raised at application level arrive through App_OnNewAuthCodeRecieved, which is
            // guarded by _shouldLoginRequestProcessed.
            App.OnNewAuthCodeRecieved += App_OnNewAuthCodeRecieved;
            // The timer must exist before AuthLogin, GenerateToken or
            // ActivateAuthenticationCodeScreen call Start or Stop on it.
            InitializeTimer();
        }

        #endregion


        #region Timer Logic

        private void InitializeTimer()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // Each tick is 30 s apart. After AuthLogin starts the timer, the first tick lands at
            // 30 s and the second at 60 s.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 30);
        }

        /// <summary>
        /// Two-stage timeout for a login started from the form. The first tick raises
        /// IsLoginViaButton, which only reads true while IsLoading is still set. The second tick
        /// gives up: it ends loading, stops the timer, and resets the counter and flag so the next
        /// attempt starts from zero.
        /// </summary>
        private void dispatcherTimer_Tick(object? sender, EventArgs? e)
        {
            if (ViaTimerCount == 0)
            {
                ViaTimerCount++;
                IsLoginViaButton = true;  
            }
            else
            {
                IsLoading = false;
                dispatcherTimer.Stop();
                ViaTimerCount = 0;
                IsLoginViaButton = false;
            }
        }
        #endregion
        /// <summary>
        /// Runs each time the screen is activated. It resets the URL flags and the home tab and
        /// copies the authorize client id and secret into AtomModel. An exception here is swallowed
        /// so activation still completes.
        /// </summary>
        protected override void OnActivate()
        {
            try
            {
                HasOAuth2UrlBeenSet = false;
                HasLoginCallbackUrlBeenSet = false;
                AtomModel.ActiveTab = TabScreen.Home;
                AtomModel.AuthorizeClientId = Common.AuthorizeClientId;
                AtomModel.AuthorizeClientSecret = Common.AuthorizeClientSecret;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Start-up path. It shows the loader, announces the centered login screen, upgrades
        /// settings if needed and restores the remembered password. It then starts the background
        /// worker for subscribers, may auto-update, initializes the SDK, and signs in automatically
        /// when a cached session is usable.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);
                if (_grantCode != null)
                {
                    // shown again for the code being signed in with (App_OnNewAuthCodeRecieved): the start has run already
                    return;
                }
                IsLoading = true;
                // Waits 2 s with the loader showing before the login screen is announced.
                await Task.Delay(2000);
                await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage
                {
                    IsCenter = true
                });
                if (App.UpgradeSettings)
                {
                    // Upgrade copies values from the previous settings store into the current one.
                    // The flag is cleared and saved so this run does not repeat it.
                    Properties.Settings.Default.Upgrade();
                    App.UpgradeSettings = false;
                    Properties.Settings.Default.Save();
                }

                // The remembered password is read from the settings provider, not from Properties,
                // and only when RememberMe is on.
                Password = Properties.Settings.Default.RememberMe ? Settings.Password : string.Empty;

                Common.KillMessageBoxIsBusy = false;
                if (Common.HasSubscription)
                {
                    _backgroundWorker.Initialize();
                }
                try
                {
                    // Auto-update is skipped when the screen is reached after a logout. Any
                    // failure is ignored so start-up continues.
                    if (!Common.IsFromLogout)
                    {
                        //check update
                        await _updateViewModel.AutoUpdate(false);
                    }
                }
                catch (Exception ex) { }
                ConnectionStatus.ClearStatus();

                IsLoading = true;
                // The SDK is initialized only while ISSDKInitialized is false. The status handler
                // is attached before Initialize so a status raised during the call is still
                // handled.
                if (!AtomModel.ISSDKInitialized)
                {
                    _atomService.InitializingStatusChanged += _atomService_InitializingStatusChanged;
                    await _atomService.Initialize("YOUR_PARTNER_SDK_HASH", Resources.AppTitle.Replace(" ", "_"));
                }

                // Both calls always run, and both must succeed for an automatic sign-in: a cached
                // token (LoadTokenFromCache refreshes an expired one) and stored login details.
                // Otherwise the form is left for the user.
                bool isTokenLoadedScussessfully = await LoadTokenFromCache();
                bool isAuthTokenAvailableInCacheOrForgot = await Common.ReadUserLoginDetail();
                if (isTokenLoadedScussessfully && isAuthTokenAvailableInCacheOrForgot)
                {
                    _fetchUserDetailsSource = FetchUserDetailsSource.already_logged_in;
                    await ProcessLoginRequest();
                }
            }
            catch (Exception ex)
            {
                // An exception carrying a positive core error code keeps that code, and anything
                // else is reported as 7000. The token is then cleared so the next start does not
                // try the same session again.
                string? code = ExtractCodeFromException(ex);
                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), code);
                }
                else
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), 7000.ToString());
                }
                ClearTokenFromCache();
                IsLoading = false;
            }
            IsLoading = false;
        }
        /// <summary>
        /// Swaps the stored username and password for a token pair through the migration service,
        /// sending the username lowercased. It returns null when either credential is blank or the
        /// reply has no body.
        /// </summary>
        private async Task<Authentication> OneTimeExecuteion()
        {
            if (Settings.Username.IsStringNotNullorEmptyorWhitespace()
               && Settings.Password.IsStringNotNullorEmptyorWhitespace())
            {
                _migrationMethod = MigrationMethod.fa_already_logged_in;
                _fetchUserDetailsSource = FetchUserDetailsSource.swap_token;
                var migrationResult = await _migrationService.GetTokenAfterMigration(Settings.Username.ToLower(), Settings.Password);
                if (migrationResult?.body != null)
                {
                    return new Authentication()
                    {
                        Token = migrationResult.body.token,
                        RefreshToken = migrationResult.body.refreshToken
                    };
                }
            }
            return null;
        }
        /// <summary>
        /// Hides the SDK loader whether initialization worked or not and records a failure in
        /// Common. In both cases it then publishes the auto-connect message. All three publishes
        /// are fire-and-forget.
        /// </summary>
        private void _atomService_InitializingStatusChanged(InitializingStatusModel status)
        {
            Common.IsShowInitializingSdkLoader = false;
            if (status.IsInitializingSuccess)
            {
                _ = _events.PublishOnUIThreadAsync(new OnShowInitializingSdkLoader { ShowInitializingSdkLoader = false, IsSdkInitializationSuccessful = true });
            }
            else
            {
                Common.IsSdkInitializationFailed = true;
                _ = _events.PublishOnUIThreadAsync(new OnShowInitializingSdkLoader { ShowInitializingSdkLoader = false, IsSdkInitializationSuccessful = false });
            }

            _ = _events.PublishOnUIThreadAsync(new OnAutoConnecAfterAppLaunch());
        }

        public string Username
        {
            get { return _username; }
            // CanLogin is computed from this value, so it is notified too.
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => Username);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }
        /// <summary>
        /// True when both fields are non-empty. Unlike CanLogin, it ignores IsLoading.
        /// </summary>
        public bool FocusOnLoginButton
        {
            get
            {
                if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                { return true; }
                return false;
            }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            // CanLogin, EnableControls, FocusOnLoginButton and IsLoginViaButton all read
            // IsLoading, so each is re-notified on every change.
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => IsLoginViaButton);
                NotifyOfPropertyChange(() => CanLogin);
                NotifyOfPropertyChange(() => EnableControls);
                NotifyOfPropertyChange(() => FocusOnLoginButton);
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

        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        /// <summary>
        /// This is only an empty check, so a username made of spaces still enables login.
        /// </summary>
        public bool CanLogin
        {
            get
            {
                return !string.IsNullOrEmpty(Username)
                    && !string.IsNullOrEmpty(Password)
                    && !IsLoading;
            }
        }

        public bool EnableControls
        {
            get
            {
                return !IsLoading;
            }
        }

        public ISettingsProvider Settings { get; }

        /// <summary>
        /// Starts a login from the form. It clears connection-location and banner state, saves the
        /// entered credentials, starts an authorization request and starts the 30-second timer. The
        /// result arrives later as a grant code through App_OnNewAuthCodeRecieved, which only lets
        /// it through because this method set _shouldLoginRequestProcessed.
        /// </summary>
        public async void AuthLogin()
        {
            try
            {
                _fetchUserDetailsSource = FetchUserDetailsSource.login_form;
                _shouldLoginRequestProcessed = true;
                AtomModel.BeforeConnectionLocation = string.Empty;
                AtomModel.AfterConnectionLocation = string.Empty;
                AtomModel.IsBannerManuallyClosed = false;
                Common.IsFromLogout = false;
                IsError = false;
                IsLoading = true;
                Settings.Username = Username;
                Settings.Password = Password;
                Properties.Settings.Default.Save();
                // Resetting the counter and flag restarts the timer's two-stage timeout from the
                // first tick.
                ViaTimerCount = 0;
                IsLoginViaButton = false;
                AuthTokenHelper.IntiateTokenRequest();
                dispatcherTimer.Start();
            }
            catch
            {
                // Only a failure while starting the request reaches this handler. In that case the
                // timer may not have been started.
                IsLoading = false;
                await ShowMessageBox(MessageBoxFor.Problemencountered);
            }
        }

        public void CreateAccount()
        {
            BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.provider.example/pricing"), true);
        }

        /// <summary>
        /// Checks the selected VPN username's status, then puts the decrypted VPN password into
        /// AtomModel. An expired, disabled or inactive status shows its box and then still falls
        /// through to the password step. The method returns false when the password lookup fails or
        /// any exception is caught, and true otherwise.
        /// </summary>
        public async Task<bool> ProcessLoginReply()
        {
            try
            {
                // The status is compared against the enum member's name as text, for example
                // "Expired".
                if (Common.SelectedVpnUsername?.status == nameof(UserStatusCode.Expired))
                {
                    Common.IsExpiredUser = true;
                    if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.expiry_reason))
                    {
                        // Expiry text is chosen in priority order: the server's expiry_reason
                        // first, then the gateway-specific text when the profile's payment gateway
                        // matches the resource name, then the generic message.
                        Common.AccountExpiredMessage = Common.SelectedVpnUsername?.expiry_reason;
                        Logger.Info("ProcessLoginReply - expiry_reason - AccountExpiredMessage:" + Common.AccountExpiredMessage);
                    }
                    else if (AtomModel.Profile?.body?.PaymentGateway?.Name == Resources.GigaNews.ToString())
                    {
                        Common.AccountExpiredMessage = Resources.GigaAccountExpiredMessage;
                        Common.IsGigaNews = true;
                        Logger.Info("ProcessLoginReply - giganews -  AccountExpiredMessage:" + Common.AccountExpiredMessage);
                    }
                    else
                    {
                        Common.AccountExpiredMessage = Resources.AccountExpiredMessage;
                        Common.IsGigaNews = false;
                        Logger.Info("ProcessLoginReply - expired -  AccountExpiredMessage:" + Common.AccountExpiredMessage);
                    }
                    IsLoading = false;
                    await ShowMessageBox(MessageBoxFor.ExpiredUser);
                }
                else if (Common.SelectedVpnUsername?.status == nameof(UserStatusCode.Disabled))
                {
                    Common.IsDisabledUser = true;
                    IsLoading = false;
                    await ShowMessageBox(MessageBoxFor.DisabledUser);
                }
                else if (Common.SelectedVpnUsername?.status == Resources.InActive.ToString())
                {
                    Common.IsInActiveUser = true;
                    IsLoading = false;
                    await ShowMessageBox(MessageBoxFor.InActiveUser);
                }
                else
                {
                    Common.IsExpiredUser = false;
                    Common.IsDisabledUser = false;
                    Common.IsInActiveUser = false;
                    Common.IsGigaNews = false;
                }

                // Loading is turned back on for the password step, even after a status box turned
                // it off.
                IsLoading = true;
                // The password comes from one of three sources, in order. First the encrypted
                // Secret already in saved settings; else a lookup by the selected VPN username and
                // UUID; else the account is marked unpaid and no password is set.
                if (Common.UserSettings.loginReply != null && Common.UserSettings.loginReply.body != null
                    && !string.IsNullOrEmpty(Common.UserSettings.loginReply.body.Secret))
                {
                    AtomModel.Password = Manager.Decrypt(Common.UserSettings.loginReply.body.Secret, true);
                }
                else if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.username))
                {
                    Common.IsUnpaidUser = false;
                    var accountReply = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username, AtomModel.UUID);
                    if (accountReply.body != null && !string.IsNullOrEmpty(accountReply.body.password))
                    {
                        AtomModel.Password = Manager.Decrypt(accountReply.body.password, true);
                        try
                        {
                            // Stores the still-encrypted value as Secret on the shared login
                            // reply. If loginReply or its body is null, the exception is
                            // swallowed.
                            Common.loginReply.body.Secret = accountReply.body.password;
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        IsLoading = false;
                        // The header message falls back to fixed text. A missing header gives a
                        // null code, which ShowLoginFailureMessage parses as 0 and therefore still
                        // shows.
                        ShowLoginFailureMessage(accountReply?.header?.message ?? "user/accountinfo failed",
                            accountReply?.header?.response_code.ToString());
                        // For email logins, the email is put back into the form's Username so the
                        // user sees which account failed.
                        if (Common.loginReply.body.Method == LoginMethod.email.ToString())
                        {
                            Username = Common.UserEmail;
                        }
                        return false;
                    }
                }
                else
                {
                    Common.IsUnpaidUser = true;
                }
                return true;
            }
            catch (ForceLogoutException)
            {
                // A forced logout returns false without showing any message.
                return false;
            }
            catch (Exception ex)
            {
                string? code = ExtractCodeFromException(ex);
                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), code);
                }
                else
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), 7001.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Shows the switch-account dialog modally on the UI dispatcher: centered on its owner, not
        /// resizable, with no taskbar entry and no window chrome. If showing throws, it tries
        /// again, up to three attempts in all, and the first show that returns ends the loop.
        /// Callers then read Common.SwitchAccountCancelled and Common.SelectedVpnUsername to learn
        /// the choice.
        /// </summary>
        public void ShowSwitchAccountWindow()
        {
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    var windowManager = new WindowManager();
                    dynamic settings = new ExpandoObject();
                    settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    settings.ResizeMode = ResizeMode.NoResize;
                    settings.ShowInTaskbar = false;
                    settings.WindowStyle = WindowStyle.None;
                    var switchAccount = IoC.Get<SwitchAccountViewModel>();
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        windowManager.ShowDialog(switchAccount, null, settings);
                    }));
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Final step once a VPN username is settled. It fills AtomModel with countries, cities,
        /// client id, token and credentials, and loads recents and favorites. It then refreshes
        /// account status flags, announces success, closes this screen and saves settings. Any
        /// exception is rethrown.
        /// </summary>
        private async Task DoLogin()
        {
            try
            {
                Common.LoadUserSettings();
                // For username/password logins where ProcessLoginReply left no VPN password, the
                // password typed in the form is used instead.
                if (Common.loginReply.body.Method == LoginMethod.username_password.ToString() && string.IsNullOrEmpty(AtomModel.Password))
                {                    
                    AtomModel.Password = Password;
                }

                AtomModel.IsLoggedIn = true;

                // Countries come from JSON cached in settings. An empty setting, a null result or
                // an empty list such as "[]" triggers a fresh fetch.
                AtomModel.Countries = string.IsNullOrEmpty(Properties.Settings.Default.AllCountries)
                    ? new List<CountryModel>() : JsonConvert.DeserializeObject<List<CountryModel>>(Properties.Settings.Default.AllCountries);
                if (AtomModel.Countries == null || AtomModel.Countries.Count == 0)
                {
                    await _atomService.GetCountriesWithPingByProtocol(string.Empty).ContinueWith(result =>
                    {
                        AtomModel.Countries = result.Result;
                    });
                }

                if (AtomModel.Cities == null || AtomModel.Cities.Count == 0)
                {
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol(string.Empty);
                }
                AtomModel.ClientId = Common.loginReply?.body?.ClientId?.ToString();
                // SetCredentials is called only after ClientId, UserToken and the password have
                // been set.
                AtomModel.UserToken = await GetToken();
                _atomService.SetCredentials();
                await Common.ReadRecentJson();
                await Common.ReadFavoriteJson();
           
                // The status flags are refreshed from the profile, which is fetched only if
                // ProcessLoginRequest did not already load it. Errors are ignored so the login
                // still completes.
                if (Common.HasSubscription)
                {
                    try
                    {
                        if (AtomModel.Profile == null)
                        {
                            AtomModel.Profile = await _dialerToServerService.GetUserProfile();
                        }
                        if (AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Status))
                        {
                            // A missing DesiredOutcome counts as 0.
                            Common.UserSettings.IsDoAchieved = AtomModel.Profile?.body?.DesiredOutcome ?? 0;
                            ConnectionStatus.DoAchieved = Common.UserSettings.IsDoAchieved;
                            if (AtomModel.Profile?.body.Status == nameof(UserStatusCode.Expired))
                            {
                                Common.IsExpiredUser = true;
                            }
                            else
                            {
                                Common.IsExpiredUser = false;
                            }
                            if (AtomModel.Profile?.body.Status == nameof(UserStatusCode.Disabled))
                            {
                                Common.IsDisabledUser = true;
                            }
                            else
                            {
                                Common.IsDisabledUser = false;
                            }
                            if (AtomModel.Profile?.body.Status == Resources.InActive.ToString())
                            {
                                Common.IsInActiveUser = true;
                            }
                            else
                            {
                                Common.IsInActiveUser = false;
                            }
                            if (AtomModel.Profile?.body.PaymentGateway?.Name == Resources.GigaNews.ToString())
                            {
                                Common.IsGigaNews = true;
                            }
                            else
                            {
                                Common.IsGigaNews = false;
                            }
                        }

                    }
                    catch (Exception ex) { }
                }

                await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage
                {
                    UserName = Username,
                    IsLoginSuccessful = true
                });
                // The screen closes only after the success message has been published.
                TryClose();
                if (Common.UserSettings != null)
                {
                    // A random 0 or 1 is drawn once, stored in user settings and reused on later
                    // logins. The byte's parity decides it: a byte of 203 gives 1, and 42 gives 0.
                    if (!Common.UserSettings.IsRandomBitGenerated)
                    {
                        byte[] bytes = new byte[1];
                        RandomNumberGenerator.Create().GetBytes(bytes);
                        Common.UserSettings.RandomBit = bytes[0] % 2;
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                        Common.UserSettings.IsRandomBitGenerated = true;
                    }
                    else
                    {
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                    }
                }
                Common.IsUserLoggedOut = false;
                // Clearing the logged-out flag and saving here makes the completed login persist.
                Common.SaveSettings(true);
            }
            catch (Exception)
            {
                // the caller (start or code exchange) shows the failure, clears the token and ends the loading
                throw;
            }
        }

        /// <summary>
        /// Shows the dialog for the given MessageBoxFor case and acts on the button pressed,
        /// usually by opening a provider web page in the browser.
        /// </summary>
        private async Task ShowMessageBox(MessageBoxFor Type, int code = -1)
        {
            switch (Type)
            {
                case MessageBoxFor.NonSubscribedUser:
                    if (MessageBoxExtended.Show("Your account doesn't have a valid subscription. Please purchase to continue accessing our premium features.", "Subscription Required",
                            MessageBoxButton.OKCancel, Resources.GARVARENAlert
                        , false, Resources.BuyNowButtonText, Resources.Cancel, true,
                        false, false, false, false, false, false) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.provider.example/pricing", true);
                    }
                    break;
                case MessageBoxFor.ExpiredUser:
                    // If the user picks the secondary button and the app is not exiting, the
                    // switch-account dialog opens. The new choice is then run through
                    // ProcessLoginReply, whose result is discarded here.
                    var messageResult = MessageBoxResponse.Primary;
                    if (Common.IsGigaNews)
                    {
                        messageResult = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                    }
                    else
                    {
                        messageResult = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                    }
                    if (!Common.AppIsExiting && messageResult == MessageBoxResponse.Secondary)
                    {
                        ShowSwitchAccountWindow();
                        if (Common.SwitchAccountCancelled == false && Common.SelectedVpnUsername != null)
                        {
                            Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                            await ProcessLoginReply();
                        }
                    }
                    break;
                case MessageBoxFor.MultipleVpnUsernames:
                    _ = MessageBoxExtended.Show(Resources.ThereAreMultipeleUsernamesAssociated,
                        Resources.MessageBoxAlertCaption, MessageBoxButton.OK,
                        Resources.GARVARENAlert, false, Resources.OK, "", true, false,
                        false, false, false, false, false);
                    break;
                case MessageBoxFor.DisabledUser:
                    // The OK button (labelled chat) opens the support page, unless the app is
                    // exiting.
                    if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled,
                            MessageBoxButton.OK, Resources.GARVARENAlert,
                            false, Resources.ChatNow, Resources.NotNow, true,
                            false, false, false, false, false, false) == MessageBoxResult.OK && !Common.AppIsExiting)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.InActiveUser:
                    if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive,
                            MessageBoxButton.OK, Resources.GARVARENAlert,
                            false, Resources.OK, "", true,
                            false, false, false, false, false, false) == MessageBoxResult.OK && !Common.AppIsExiting)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.AccountNotAvailable:
                    // OK (labelled contact support) opens the support page, and Cancel just closes
                    // the box.
                    if (MessageBoxExtended.Show(Resources.AccountNotAvailableMessage, Resources.MessageBoxSorryCaption,
                            MessageBoxButton.OKCancel, Resources.GARVARENAlert,
                        false, Resources.ContactSupport, Resources.Cancel, true,
                        false, false, false, false, false, false) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.Problemencountered:
                    MessageBoxExtended.Show(Resources.Somethingwentwrong,
                        Resources.MessageBoxSorryCaption, MessageBoxButton.OK,
                        Resources.GARVARENAlert, false, Resources.OK, "", true, false,
                        false, false, false, false, false);
                    break;
            }
        }

        /// <summary>
        /// Enter in the form calls AuthLogin directly, without consulting CanLogin. Other keys and
        /// non-key events are ignored.
        /// </summary>
        public void KeyDownAction(ActionExecutionContext context)
        {
            var keyEventArgs = context.EventArgs as KeyEventArgs;

            if (keyEventArgs != null && keyEventArgs.Key == Key.Return)
            {
                AuthLogin();
            }
        }

        /// <summary>
        /// Looks in the token cache and then in the registry cache. It returns true whenever saved
        /// data is found, either after installing an unexpired token or after refreshing an expired
        /// one from its refresh token. It returns false when neither cache holds data. A failed
        /// refresh throws to the caller.
        /// </summary>
        private async Task<bool> LoadTokenFromCache()
        {
            if (AuthTokenHelper.IsAuthTokenAvailableInCache() || AuthTokenHelper.IsAuthTokenAvailableInRegCache())
            {
                var savedTokenData = AuthTokenHelper.RetrieveAuthTokenFromCache();
                if (savedTokenData != null)
                {
                    var authModel = new Authentication()
                    {
                        Token = savedTokenData.Token,
                        ExpiresIn = savedTokenData.ExpiresIn,
                        TokenType = savedTokenData.TokenType,
                        RefreshTokenExpiresIn = savedTokenData.RefreshTokenExpiresIn,
                        UserId = savedTokenData.UserId,
                        RefreshToken = savedTokenData.RefreshToken,
                        TokenGenerationTime = savedTokenData.TokenGenerationTime
                    };
                    if (authModel.IsTokenExpired == false)
                    {
                        AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(authModel);
                    }
                    else
                    {
                        await AuthTokenHelper.GenerateTokenFromRefreshToken(authModel.RefreshToken);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs out fully: it drops the login reply and the logged-in flag, logs out the token
        /// helper and empties the stored authentication JSON. It also re-arms
        /// _shouldLoginRequestProcessed so the next grant code is accepted.
        /// </summary>
        private void ClearTokenFromCache()
        {
            ClearUserLoginDetailsFromCache();
            AuthTokenHelper.Logout();
            Settings.AuthenticationJson = string.Empty;
            Settings.SaveSettings();
            _shouldLoginRequestProcessed = true;
        }

        /// <summary>
        /// Expects Common.UserSettings to be non-null, because it writes IsLoggedIn on it.
        /// </summary>
        private void ClearUserLoginDetailsFromCache()
        {
            Common.loginReply = null;
            Common.UserSettings.IsLoggedIn = false;
            Common.SaveSettings(true);
        }

        /// <summary>
        /// Turns a valid token into one chosen VPN account. It marks the auth login in settings,
        /// fetches the profile into Common.loginReply, records email and client type, picks a VPN
        /// username, checks it with ProcessLoginReply and finishes with DoLogin. Each early return
        /// clears the token, so DoLogin runs only after a username was chosen and its check passed.
        /// </summary>
        private async Task ProcessLoginRequest()
        {
            Properties.Settings.Default.IsLoggedInWithAuth = true;
            Properties.Settings.Default.IsLoggedIn = false;
            Properties.Settings.Default.Save();
            Settings.IsUserloginWithAuthAfterUpdate = true;
            Settings.SaveSettings();
            await Common.ReadUserLoginDetail();
            if (Common.UserSettings.loginReply != null)
            {
                Common.loginReply = await _dialerToServerService.GetUserProfile();
                // Keeps the earlier profile when the fetch returns null.
                AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
            }
            else
            {
                var tokens = await GetToken();
                _fetchUserDetailsAction = FetchUserDetailsAction.user_info;
                Common.loginReply = await _dialerToServerService.GetUserProfile();
                AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
            }
            Common.UserEmail = Common.loginReply.body.Email;

            Common.SetDefaultUserValues(Common.loginReply.body.VPNUsers?.FirstOrDefault());

            // A missing client type, or "unpaid" in any letter case, marks the user unpaid. Other
            // types leave the flag unchanged here.
            if (string.IsNullOrEmpty(Common.loginReply.body.ClientType) ||
                Common.loginReply.body.ClientType.Equals("unpaid", StringComparison.OrdinalIgnoreCase))
            {
                Common.IsUnpaidUser = true;
            }
            Common.VpnUsernames = Common.loginReply.body.VPNUsers;
            Common.SelectedVpnUsername = null;

            // The count decides the path. One user is taken directly. Several use the first one
            // flagged is_selected, or else ask through the switch-account dialog. Zero or a null
            // list shows AccountNotAvailable: with a null list, Count() through ?. yields null,
            // which compares false to both 1 and > 1.
            if (Common.VpnUsernames?.Count() == 1)
            {
                Common.SelectedVpnUsername = Common.VpnUsernames?.FirstOrDefault();
                AtomModel.Username = Common.SelectedVpnUsername.username;
                Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                var isSuccessful = await ProcessLoginReply();
                if (!isSuccessful)
                {
                    ClearTokenFromCache();
                    IsLoading = false;
                    return;
                }
            }
            else if (Common.VpnUsernames?.Count() > 1)
            {
                if (Common.VpnUsernames != null && Common.VpnUsernames.Any())
                {
                    if (Common.VpnUsernames.Any(x => x.is_selected))
                    {
                        Common.SelectedVpnUsername = Common.VpnUsernames?.FirstOrDefault(x => x.is_selected);
                        AtomModel.Username = Common.SelectedVpnUsername.username;
                        Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                        var isSuccessfull = await ProcessLoginReply();
                        if (!isSuccessfull)
                        {
                            ClearTokenFromCache();
                            IsLoading = false;
                            return;
                        }
                    }
                    else
                    {
                        ShowSwitchAccountWindow();
                        // A cancelled dialog or no selection ends the login with the token
                        // cleared.
                        if (Common.SwitchAccountCancelled == true || Common.SelectedVpnUsername == null)
                        {
                            ClearTokenFromCache();
                            IsLoading = false;
                            return;
                        }
                        AtomModel.Username = Common.SelectedVpnUsername.username;
                        Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                        var isSuccessfull = await ProcessLoginReply();
                        if (!isSuccessfull)
                        {
                            ClearTokenFromCache();
                            IsLoading = false;
                            return;
                        }
                    }
                }
            }
            else
            {
                IsLoading = false;
                if (Common.loginReply.body.Method == LoginMethod.email.ToString())
                {
                    Username = Common.UserEmail;
                }
                await ShowMessageBox(MessageBoxFor.AccountNotAvailable);
                ClearTokenFromCache();
                return;
            }
            await DoLogin();
        }

        /// <summary>
        /// Returns only the access token string from the helper's current tokens.
        /// </summary>
        private async Task<string> GetToken()
        {
            var tokens = await AuthTokenHelper.GetAuthToken();
            return tokens.Token;
        }

        /// <summary>
        /// Clears the token, stops loading and asks the shell to show the login view.
        /// </summary>
        private async void GoBackToAuthenticationViewModel()
        {
            ClearTokenFromCache();
            IsLoading = false;
            await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage
            {
                ShowLogin = true,
            });
        }

        public string AutherizationCode { get; set; }

        public async void LaunchLoginScreen()
        {
            await _events.PublishOnUIThreadAsync(new OnViewActivateLoginScreenOnCancelRequest());
        }

        /// <summary>
        /// Entry point for a grant code. Only the first code after the gate is re-armed goes
        /// through, and the flag is cleared before the exchange starts. If this screen is not
        /// active, the shell is asked to show it before the exchange begins.
        /// </summary>
        private void App_OnNewAuthCodeRecieved(string authGrantcode)
        {
            try
            {
                if (!_shouldLoginRequestProcessed)
                    return;
                _shouldLoginRequestProcessed = false;
                IsLoginViaButton = false;
                ViaTimerCount = 0;
                if (!IsActive)
                {
                    LaunchLoginScreen();
                }
                GetAuthToken(authGrantcode);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resolves the incoming code through AuthTokenHelper and passes the resulting code to
        /// GenerateToken. A null result or missing code ends silently, and exceptions are
        /// swallowed.
        /// </summary>
        public async void GetAuthToken(string code)
        {
            try
            {
                var result = await AuthTokenHelper.GetAuthTokenFromCode(code);
                if (result?.AuthCode.Code != null)
                {
                    GenerateToken(result?.AuthCode.Code);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Matches the exact type only, so a subclass or a wrapped exception yields an empty
        /// string. An ErrorCode of 8123 gives "8123", and 0 or a negative value gives an empty
        /// string.
        /// </summary>
        private string ExtractCodeFromException(Exception exception)
        {
            string code = string.Empty;
            if (exception.GetType() == typeof(GARVARENCoreException))
            {
                GARVARENCoreException? coreException = exception as GARVARENCoreException;
                if (coreException?.ErrorCode > 0)
                {
                    code = coreException.ErrorCode.ToString();
                }
            }
            return code;
        }

        /// <summary>
        /// Exchanges the grant code for tokens, records the user id as AtomModel.UUID and runs
        /// ProcessLoginRequest. The timer is stopped first so its second tick cannot turn loading
        /// off during the exchange.
        /// </summary>
        public async void GenerateToken(string authGrantcode)
        {
            try
            {
                _grantCode = authGrantcode;
                IsLoading = true;
                dispatcherTimer.Stop();
                _fetchUserDetailsAction = FetchUserDetailsAction.access_token;
                await AuthTokenHelper.GenerateAuthToken(authGrantcode);
                AtomModel.UUID = (await AuthTokenHelper.GetAuthToken()).UserId;
                _fetchUserDetailsAction = null;
                await ProcessLoginRequest();
            }
            catch (Exception ex)
            {
                string? code = ExtractCodeFromException(ex);
                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), code);
                }
                else
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), 7000.ToString());
                }
                ClearTokenFromCache();
                IsLoading = false;
            }
            finally
            {
                _grantCode = null;
            }
        }

        /// <summary>
        /// Stops the login timer and loading, then asks the shell to show the authentication-code
        /// screen.
        /// </summary>
        public async void ActivateAuthenticationCodeScreen()
        {
            dispatcherTimer.Stop();
            IsLoading = false;
            IsLoginViaButton = false;
            await _events.PublishOnUIThreadAsync(new OnViewAuthenticationCodeScreenRequest());
        }

        private bool _isLoginViaButton = false;
        /// <summary>
        /// Reads true only while loading. For example, the flag set with IsLoading false still
        /// reads false, which is why the IsLoading setter re-notifies this property.
        /// </summary>
        public bool IsLoginViaButton
        {
            get { return IsLoading && _isLoginViaButton; }
            set
            { 
                _isLoginViaButton = value; 
                NotifyOfPropertyChange(() => IsLoginViaButton);
            }
        }
        public bool HasOAuth2UrlBeenSet { get; private set; }
        public bool HasLoginCallbackUrlBeenSet { get; private set; }
        /// <summary>
        /// Marks the source as a code and re-arms the gate, so a code sent as a message is accepted
        /// even if an earlier code has already closed the gate.
        /// </summary>
        public void Handle(OnLoginWithGrantCodeRequest request)
        {
            _fetchUserDetailsSource = FetchUserDetailsSource.code;
            _shouldLoginRequestProcessed = true;
            App_OnNewAuthCodeRecieved(request.GrantCode);
        }
        /// <summary>
        /// Shows a failure box whose header is the login-failure text, with the code appended in
        /// parentheses, for example " (7000)". Codes 8000 to 8999 show nothing. A null or
        /// non-numeric code parses to 0 and is shown, and the suffix is added only when the code
        /// text is not blank.
        /// </summary>
        private void ShowLoginFailureMessage(string? internalError, string? code)
        {
            int.TryParse(code, out int iCode);
            internalError = internalError ?? Resources.LoginFailureErrorMessage;
            var messageBoxHeader = Resources.LoginFailureErrorMessage;
            if (code.IsStringNotNullorEmptyorWhitespace())
            {
                messageBoxHeader = messageBoxHeader + $" ({code})";
            }

            if (iCode is < 8000 or >= 9000)
            {
                // give an option to talk to support
                var result = MessageBoxExtended.Show(
                    messageBoxHeader, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo,
                    Resources.GARVARENAlert,
                                         false, Resources.LoginFailureErrorButtonText, Resources.TalkToSupport, true,
                                         false, false, false, false, false, false);
                // No or Cancel, the talk-to-support button, opens the support page in the browser,
                // while Yes just closes the box.
                switch (result)
                {
                    case MessageBoxResult.No:
                    case MessageBoxResult.Cancel:
                        BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.provider.example/"), true);
                        break;
                }
            }
        }
    }
}

namespace GARVAREN.App.Models
{
    /// <summary>
    /// Values for _migrationMethod; OneTimeExecuteion sets fa_already_logged_in.
    /// </summary>
    enum MigrationMethod
    {
        fa_already_logged_in,
        fa_swap_success_binded_login_with_username_and_password,
        already_logged_in
    }
    /// <summary>
    /// Handle sets code, AuthLogin sets login_form, OnViewLoaded sets already_logged_in and
    /// OneTimeExecuteion sets swap_token.
    /// </summary>
    enum FetchUserDetailsSource
    {
        code,
        stored_token,
        swap_token,
        login_form,
        already_logged_in
    }

    /// <summary>
    /// GenerateToken sets access_token during the exchange and clears it afterwards.
    /// ProcessLoginRequest sets user_info when no stored login reply exists.
    /// </summary>
    public enum FetchUserDetailsAction
    {
        user_info,
        access_token
    }
}
