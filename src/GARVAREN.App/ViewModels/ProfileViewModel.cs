/*
 * Backs the account-details screen. It fills bindable user, subscription, expiry and add-on fields
 * from AtomModel.Profile, using either the cached profile or one fetched through the
 * dialer-to-server service, and it drives the switch-account flow. A switch runs in order: refresh
 * the profile and VPN usernames, show the selection dialog, then, if the choice changed, check the
 * chosen username and fetch its key in ProcessLoginReply, set the session up again in DoLogin and
 * refill the fields. State is shared through the static Common and AtomModel members, and loaders
 * are driven by events published on the aggregator. Incoming OnShowSwitchAccountRequest and
 * RefreshAddonDetails messages are handled only by the instance recorded in a static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using GARVAREN.App.Helper;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Core.Interfaces;
using GARVAREN.Descifrar;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using GARVAREN.Entity.Enums;
using static GARVAREN.Entity.Models.DTO.Body;
using GARVAREN.App.Extension;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// The menu-related members set in the constructor (DisplayName, DisplayImage and the rest) are
    /// inherited. The two IHandle interfaces let the event aggregator deliver the matching messages
    /// to the Handle methods once Subscribe has been called.
    /// </summary>
    public class ProfileViewModel : ConnectionStatus,
         IHandle<OnShowSwitchAccountRequest>,
         IHandle<RefreshAddonDetails>
    {
        #region Fields 

        /// <summary>
        /// Assigned only in the constructor. _events is also used throughout to publish loader,
        /// error, switch and logout messages.
        /// </summary>
        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private IAtomService _atomService;
        /// <summary>
        /// Substrings searched for in each add-on's Slug. A match clears the corresponding
        /// Get...Addon flag during a profile refresh.
        /// </summary>
        private const string _dedicatedIPKey = "dedicated_ip";
        private const string _portForwardingKey = "port_forwarding";
        private const string dedicatedIPUrlKey = "addondedicatedip";
        private const string pfUrlKey = "addonportforwarding";
        /// <summary>
        /// Resolved from the IoC container on first access and cached in the static _Logger, so
        /// every instance shares one logger.
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                if (_Logger == null)
                {
                    _Logger = IoC.Get<ILogger>();
                }
                return _Logger;
            }
        }
        /// <summary>
        /// Holds the instance most recently constructed or activated. The Handle methods compare
        /// against it, so when several instances are subscribed only this one reacts to a broadcast
        /// message.
        /// </summary>
        private static ProfileViewModel _lastInitiatedModel;
        private static ILogger _Logger;
        /// <summary>
        /// Set true by CheckProfile and cleared by UpdateProfile once its fetch attempt finishes,
        /// whether the fetch succeeds or fails.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        private string _remainingDaysTxt;
        /// <summary>
        /// Placeholders shown until a profile is loaded. Once one is loaded, missing values are
        /// displayed as "--" instead.
        /// </summary>
        private string _user = "---";
        private string _userEmail = "---";
        private string _userName = "---";
        private string _subscriptionType = "---";
        private string _subscriptionStatus = "---";
        private string _expiry = "---";
        private string _billingCycle = "---";
        /// <summary>
        /// Starts as an empty collection, so Addons is not null before the first profile load.
        /// </summary>
        private BindableCollection<ActiveAddon> _addons = new BindableCollection<ActiveAddon>();
        private bool _isShowAddons;
        private bool _isSwitchUser;
        private bool _isPasswordManager;
        private Visibility _gracePeriodVisibility;
        private Visibility _expiryMessageAndRenewButtonVisibility;
        private Visibility _expiryDateVisibility;
        /// <summary>
        /// Both flags are reset to true on each profile refresh. They are then cleared by an owned
        /// add-on of that kind or by HideAddonButtonsForExpireAndGracePeriodUser.
        /// </summary>
        private bool _getDedicatedIPAddon;
        private bool _getPortForwordingAddon;

        #endregion

        #region Properties
        public string RemainingDaysTxt
        {
            get => _remainingDaysTxt; set { _remainingDaysTxt = value; NotifyOfPropertyChange(() => RemainingDaysTxt); }
        }
        public string User
        {
            get => _user; set { _user = value; NotifyOfPropertyChange(() => User); }
        }
        public string UserEmail
        {
            get => _userEmail; set { _userEmail = value; NotifyOfPropertyChange(() => UserEmail); }
        }
        public string UserName
        {
            get => _userName; set { _userName = value; NotifyOfPropertyChange(() => UserName); }
        }
        public string SubscriptionType
        {
            get => _subscriptionType; set { _subscriptionType = value; NotifyOfPropertyChange(() => SubscriptionType); }
        }
        public string SubscriptionStatus
        {
            get => _subscriptionStatus; set { _subscriptionStatus = value; NotifyOfPropertyChange(() => SubscriptionStatus); }
        }
        public string Expiry
        {
            get => _expiry; set { _expiry = value; NotifyOfPropertyChange(() => Expiry); }
        }
        public string BillingCycle
        {
            get => _billingCycle; set { _billingCycle = value; NotifyOfPropertyChange(() => BillingCycle); }
        }
        public Boolean IsShowAddons
        {
            get => _isShowAddons; set { _isShowAddons = value; NotifyOfPropertyChange(() => IsShowAddons); }
        }
        public BindableCollection<ActiveAddon> Addons
        {
            // Assigning a collection recomputes IsShowAddons; for example, an empty list sets it
            // false. The value must not be null because Count() is called on it. Changing the
            // collection in place does not update IsShowAddons, which is why a new
            // BindableCollection is assigned each time.
            get => _addons; set { _addons = value; if (_addons.Count() > 0)  IsShowAddons = true; else IsShowAddons = false; NotifyOfPropertyChange(() => Addons); }
        }
        /// <summary>
        /// Only ever set to true, by UpdateProfile when more than one VPN username is cached.
        /// </summary>
        public bool IsSwitchUser
        {
            get => _isSwitchUser; set { _isSwitchUser = value; NotifyOfPropertyChange(() => IsSwitchUser); }
        }
        public bool IsPasswordManager
        {
            get => _isPasswordManager; set { _isPasswordManager = value; NotifyOfPropertyChange(() => IsPasswordManager); }
        }
        /// <summary>
        /// UpdateProfile resets the three visibilities (grace period and renew prompt collapsed,
        /// expiry date visible) and then switches them by profile status and grace period.
        /// </summary>
        public Visibility GracePeriodVisibility
        {
            get => _gracePeriodVisibility;
            set { _gracePeriodVisibility = value; NotifyOfPropertyChange(() => GracePeriodVisibility); }
        }
        public Visibility ExpiryMessageAndRenewButtonVisibility
        {
            get => _expiryMessageAndRenewButtonVisibility;
            set { _expiryMessageAndRenewButtonVisibility = value; NotifyOfPropertyChange(() => ExpiryMessageAndRenewButtonVisibility); }
        }
        public Visibility ExpiryDateVisibility
        {
            get => _expiryDateVisibility;
            set { _expiryDateVisibility = value; NotifyOfPropertyChange(() => ExpiryDateVisibility); }
        }
        public Boolean GetDedicatedIPAddon
        {
            get => _getDedicatedIPAddon; set { _getDedicatedIPAddon = value; NotifyOfPropertyChange(() => GetDedicatedIPAddon); }
        }
        public Boolean GetPortForwordingAddon
        {
            get => _getPortForwordingAddon; set { _getPortForwordingAddon = value; NotifyOfPropertyChange(() => GetPortForwordingAddon); }
        }


        #endregion Properties

        #region Constructor

        /// <summary>
        /// Because the subscription happens in the constructor, handled messages can arrive before
        /// the view is shown. Claiming _lastInitiatedModel here means a newer instance takes over
        /// event handling from older ones.
        /// </summary>
        public ProfileViewModel(
            IEventAggregator events,
            IDialerToServerService dialerToServerService,
            IAtomService atomService
            )
        {
            _events = events;
            _events.Subscribe(this);
            _dialerToServerService = dialerToServerService;
            _atomService = atomService;

            // DisplayName doubles as the resource key of the menu icon. The as-cast leaves
            // DisplayImage null if that resource is missing or is not a DrawingImage.
            DisplayName = "ic_menu_user";
            AutomationId = "ic_users_menu";
            DisplayImage = Application.Current.Resources[DisplayName] as DrawingImage;
            DisplayItemName = Resources.AccountDetailsMenuText;
            UnreadNotificationCount = string.Empty;

            _lastInitiatedModel = this;
        }
        #endregion Constructor

        #region Activate

        /// <summary>
        /// Declared async void because it overrides a void method. Each activation marks the
        /// profile tab active, reclaims _lastInitiatedModel and publishes an OnErrorMessage with
        /// IsError false.
        /// </summary>
        protected async override void OnActivate()
        {
            AtomModel.ActiveTab = TabScreen.Profile;
            _lastInitiatedModel = this;

            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
        }

        #endregion Activate

        #region Profile handling methods

        /// <summary>
        /// Fetches the profile and compares it with the cached one using the profile type's !=
        /// operator. Only when they differ is the new profile stored in both Common.loginReply and
        /// AtomModel.Profile.
        /// </summary>
        private async Task CheckProfile()
        {
            IsLoading = true;
            try
            {
                var newProfile = await _dialerToServerService.GetUserProfile();
                if (AtomModel.Profile != newProfile)
                {
                    Common.loginReply = newProfile;
                    AtomModel.Profile = newProfile;
                    // The discards start the UI refresh and a settings save without awaiting them,
                    // so exceptions from either task are not observed here.
                    _ = UpdateProfile();
                    _ = Common.SaveSettings(true);
                }
            }
            catch (Exception)
            {
                IsLoading = false;
            }
        }

        #endregion

        #region Log On Methods

        /// <summary>
        /// Every load of the view forces a fresh API fetch through UpdateProfile(true) rather than
        /// relying on the cached profile.
        /// </summary>
        protected async override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            await UpdateProfile(true);
        }

        #endregion Log On Methods

        #region Switch Account Methods

        /// <summary>
        /// Makes up to three attempts to open the switch-account dialog modally. The loop breaks
        /// after the first ShowDialog call that returns without throwing. Exceptions from failed
        /// attempts are discarded, so after three failures the method returns with no dialog shown.
        /// </summary>
        public void ShowSwitchAccountWindow()
        {
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    WindowManager manager = new WindowManager();

                    // Caliburn.Micro's WindowManager applies these members as window properties,
                    // giving a borderless, non-resizable dialog centred on its owner and left out
                    // of the taskbar.
                    dynamic settings = new ExpandoObject();
                    settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    settings.ResizeMode = ResizeMode.NoResize;
                    settings.ShowInTaskbar = false;
                    settings.WindowStyle = WindowStyle.None;

                    // Resolved from the IoC container inside the loop, so each attempt requests
                    // the view model anew.
                    SwitchAccountViewModel switchAccountViewModel = IoC.Get<SwitchAccountViewModel>();
                    manager.ShowDialog(switchAccountViewModel, null, settings);
                    break;
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and refreshes the profile and the cached VPN username list
        /// that the switch dialog shows. If the fetch returns null, AtomModel.Profile keeps its old
        /// value. Any exception is swallowed, so the caller goes on to the dialog with whatever
        /// list was cached before.
        /// </summary>
        private Task GetLatestUserInfoFromAuth()
        {
            return Task.Run(async () =>
            {
                try
                {
                    await GetToken();
                    Common.loginReply = await _dialerToServerService.GetUserProfile();
                    AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
                    Common.VpnUsernames = Common.loginReply.body.VPNUsers;
                }
                catch (Exception ex)
                {
                }
            });
        }
        /// <summary>
        /// Changes the active VPN username, and refuses to do so while connected or connecting. It
        /// records the current selection, refreshes the usernames with a loader shown and opens the
        /// dialog. Further work happens only when the dialog changed Common.SelectedVpnUsername and
        /// a profile body exists. On success it refills every displayed field the same way
        /// UpdateProfile does. If ProcessLoginReply fails, it restores the previous selection and
        /// returns early.
        /// </summary>
        public async void SwitchUser()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(Resources.SwitchUserDisconnectVPN, Resources.Warning, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK, "", true);
            }
            else
            {
                VpnUsername PrevousSelection = Common.SelectedVpnUsername;
                // The previous username also goes into Common.LastSelectionOfAccount, which
                // ProcessLoginReply later passes to Common.RemoveLoginResponse.
                Common.LastSelectionOfAccount = PrevousSelection.username;
                ShowFetchingUserNamesLoader(true);
                await GetLatestUserInfoFromAuth();
                ShowFetchingUserNamesLoader(false);
                // ShowDialog is modal, so this call returns only after the dialog closes and the
                // comparison below sees the dialog's choice.
                ShowSwitchAccountWindow();

                // Compared by username string. Picking the same account again, or closing the
                // dialog without a change, leaves everything as it was.
                if (PrevousSelection?.username != Common.SelectedVpnUsername?.username)
                {
                    if (AtomModel.Profile?.body != null)
                    {
                        ShowLoader(true);
                        // Tray items stay disabled during the switch. They are re-enabled on the
                        // early return below and at the end of this block.
                        Common.DisableTrayItems();
                        Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                        // ProcessLoginReply returns false only after it has already shown a
                        // message, so this branch only rolls back the selection and the tray.
                        if (!await ProcessLoginReply())
                        {
                            Common.SelectedVpnUsername = PrevousSelection;
                            Common.EnableTrayItems();
                            return;
                        }
                        else
                        {
                            // If session setup fails, the previous username is restored and the
                            // profile body is cleared. Every field below then falls back to "--",
                            // the add-on list empties and both add-on flags end false.
                            if (!await DoLogin())
                            {
                                Common.SelectedVpnUsername = PrevousSelection;
                                AtomModel.Profile.body = null;
                            }
                            else
                            {
                                User = AtomModel.Username;
                                // Published without awaiting, so the field refresh below does not
                                // wait for subscribers.
                                _events.PublishOnUIThreadAsync(new OnUserSwitchedRequest());
                            }
                        }

                        if (AtomModel.Profile?.body != null && !String.IsNullOrEmpty(AtomModel.Profile?.body.Email))
                        {
                            UserEmail = AtomModel.Profile?.body.Email;
                        }
                        else
                        {
                            UserEmail = "--";
                        }
                        if (AtomModel.Profile?.body != null && !String.IsNullOrEmpty(AtomModel.Profile?.body.Username))
                        {
                            UserName = AtomModel.Profile?.body.Username;
                        }
                        else
                        {
                            UserName = "--";
                        }
                        if (AtomModel.Profile?.body != null && !String.IsNullOrEmpty(AtomModel.Profile?.body.ClientType))
                        {
                            // Capitalises only the first character; for example, "premium" becomes
                            // "Premium". The IsNullOrEmpty check guarantees that index 0 exists.
                            SubscriptionType = char.ToUpper(AtomModel.Profile.body.ClientType[0]) + AtomModel.Profile?.body.ClientType.Substring(1);
                        }
                        else
                        {
                            SubscriptionType = "--";
                        }
                        if (AtomModel.Profile?.body != null && !String.IsNullOrEmpty(AtomModel.Profile?.body.BillingCycle))
                        {
                            BillingCycle = char.ToUpper(AtomModel.Profile.body.BillingCycle[0]) + AtomModel.Profile?.body.BillingCycle.Substring(1);
                        }
                        else
                        {
                            BillingCycle = "--";
                        }


                        if (AtomModel.Profile?.body != null && !String.IsNullOrEmpty(AtomModel.Profile?.body.Status))
                        {
                            SubscriptionStatus = char.ToUpper(AtomModel.Profile.body.Status[0]) + AtomModel.Profile?.body.Status.Substring(1);
                        }
                        else
                        {
                            SubscriptionStatus = "--";
                        }
                        if (AtomModel.Profile?.body?.ActiveAddons != null)
                        {
                            if (AtomModel.Profile?.body.ActiveAddons.Count > 0)
                            {
                                // Numbers the add-ons from 1 in list order, giving ids such as
                                // "addon_1", "addon_2". The ids are written onto the profile's own
                                // objects before those objects are wrapped in the new collection.
                                int addonIndex = 1;
                                foreach (ActiveAddon addon in AtomModel.Profile?.body.ActiveAddons)
                                {
                                    addon.AddonText_AutomationId = "addon_" + addonIndex;
                                    addonIndex++;
                                }

                                Addons = new BindableCollection<ActiveAddon>(AtomModel.Profile?.body.ActiveAddons);
                            }
                            else
                            {
                                Addons = new BindableCollection<ActiveAddon>();
                            }

                        }
                        else
                        {
                            Addons = new BindableCollection<ActiveAddon>();
                        }

                        // Both flags start true here and are cleared by a matching add-on below or
                        // by the final HideAddonButtonsForExpireAndGracePeriodUser call.
                        GetDedicatedIPAddon = true;
                        GetPortForwordingAddon = true;
                        IsPasswordManager = false;

                        if (Addons != null && Addons.Count > 0)
                        {
                            foreach (var item in Addons)
                            {
                                try
                                {
                                    if (item != null)
                                    {
                                        // Rewrites the add-on's expiry in place as a two-digit
                                        // day, the full month name and the year. Unparsable text
                                        // becomes "--" and the label then shows only the title.
                                        var success = DateTimeOffset.TryParse(item.Expiry, out var expDate);
                                        if (success)
                                        {
                                            item.Expiry = expDate.ToString("dd MMMM, yyyy");
                                        }
                                        else
                                        {
                                            item.Expiry = "--";
                                        }

                                        if (success)
                                        {
                                            item.AddonText = item.Title + " (" + Resources.AddOnExpiresOn + " " + expDate.ToString("dd MMMM, yyyy") + ")";
                                        }
                                        else
                                        {
                                            item.AddonText = item.Title ?? "";
                                        }

                                        // A slug containing the key marks that add-on type as
                                        // owned. The second condition only avoids raising the
                                        // property change again once the flag is already cleared.
                                        if (item.Slug.Contains(_dedicatedIPKey) && GetDedicatedIPAddon)
                                        {
                                            GetDedicatedIPAddon = false;
                                        }

                                        if (item.Slug.Contains(_portForwardingKey) && GetPortForwordingAddon)
                                        {
                                            GetPortForwordingAddon = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure while handling one add-on sets its expiry to "--",
                                    // and the loop moves on to the next item.
                                    item.Expiry = "--";
                                }
                            }
                        }
                        
                        try
                        {
                            // The account expiry follows the same format rule. A null or
                            // unparsable value, or a missing body (which throws here and is
                            // caught), ends as "--".
                            Expiry = AtomModel.Profile?.body.ExpiryDate;
                            if (DateTimeOffset.TryParse(Expiry, out var expDate))
                            {
                                Expiry = expDate.ToString("dd MMMM, yyyy");
                            }
                            else
                            {
                                Expiry = "--";
                            }
                        }
                        catch (Exception ex)
                        {
                            Expiry = "--";
                        }
                        
                        ShowLoader(false);
                        Common.EnableTrayItems();
                        // Runs last so that it can override the per-add-on flags for trial or
                        // expired accounts.
                        HideAddonButtonsForExpireAndGracePeriodUser();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the newly selected VPN username and, for login methods other than
        /// username_password, fetches its key. For expired, disabled or inactive accounts the
        /// status check sets the matching Common flag and shows a message, but the method keeps
        /// going. Returns false only after showing an error: account not available, no key
        /// returned, or any exception. Otherwise it returns true.
        /// </summary>
        public async Task<bool> ProcessLoginReply()
        {
            try
            {
                // Status strings are compared with the enum member names using exact,
                // case-sensitive string equality.
                if (Common.SelectedVpnUsername?.status == UserStatusCode.Expired.ToString())
                {
                    Common.IsExpiredUser = true;
                    // The expiry message is chosen in this order: the username's own
                    // expiry_reason, then a gateway-specific text when the profile's payment
                    // gateway name matches a resource string, then the generic text. IsGigaNews is
                    // left unchanged in the first case.
                    if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.expiry_reason))
                    {
                        Common.AccountExpiredMessage = Common.SelectedVpnUsername?.expiry_reason;
                        Logger.Info($"Profile - expiry_reason - " +
                          $"AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }
                    else if (AtomModel.Profile?.body?.PaymentGateway?.Name == Resources.GigaNews.ToString())
                    {
                        Common.AccountExpiredMessage = Resources.GigaAccountExpiredMessage;
                        Common.IsGigaNews = true;
                        Logger.Info($"ProcessLoginReply - giganews - " +
                          $" AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }
                    else
                    {
                        Common.AccountExpiredMessage = Resources.AccountExpiredMessage;
                        Common.IsGigaNews = false;
                        Logger.Info($"ProcessLoginReply - expired - " +
                         $" AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }

                    // For the expired case, ShowMessageBox may start SwitchUser again from its
                    // dialog before this method goes on to the key step.
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.ExpiredUser);
                }
                else if (Common.SelectedVpnUsername?.status == UserStatusCode.Disabled.ToString())
                {
                    Common.IsDisabledUser = true;
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.DisabledUser);
                }
                else if (Common.SelectedVpnUsername?.status == Resources.InActive.ToString())
                {
                    Common.IsInActiveUser = true;
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.InActiveUser);
                }
                else
                {
                    Common.IsExpiredUser = false;
                    Common.IsDisabledUser = false;
                    Common.IsInActiveUser = false;
                    Common.IsGigaNews = false;
                }
                // The loader is shown again here because each status branch above hid it before
                // showing its message box.
                ShowLoader(true);

                // Accounts whose login method is username_password skip this block and return true
                // straight away. Other methods request a key for the lower-cased selected username
                // together with the device UUID.
                if (Common.loginReply.body.Method != LoginMethod.username_password.ToString())
                {
                    var result = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username.ToLower(), AtomModel.UUID);
                    if (result.body != null && !string.IsNullOrEmpty(result.body.password))
                    {
                        // The key is kept decrypted in AtomModel.Password and in its received form
                        // as Common.loginReply.body.Secret. A failure while setting Secret is
                        // ignored, so the old account's saved login response is still removed and
                        // the settings are still written.
                        AtomModel.Password = Manager.Decrypt(result.body.password, true);
                        try
                        {
                            Common.loginReply.body.Secret = result.body.password;
                        }
                        catch (Exception)
                        {
                        }
                        await Common.RemoveLoginResponse(Common.LastSelectionOfAccount);
                        await Common.SaveSettings(false);
                    }
                    else if (result.body != null && !result.body.is_migrated)
                    {
                        ShowLoader(false);
                        ShowMessageBox(MessageBoxFor.AccountNotAvailable, result.header.response_code);
                        if (Common.loginReply.body.Method == LoginMethod.email.ToString())
                        {
                            AtomModel.Username = Common.UserEmail;
                        }
                        return false;
                    }
                    else
                    {
                        ShowLoader(false);
                        ShowMessageBox(MessageBoxFor.Problemencountered);
                        if (Common.loginReply.body.Method == LoginMethod.email.ToString())
                        {
                            AtomModel.Username = Common.UserEmail;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this method ends in the generic failure dialog and false,
                // including one from reading a null login reply above.
                ShowLoader(false);
                ShowMessageBox(MessageBoxFor.Problemencountered);
                if (Common.loginReply?.body?.Method == LoginMethod.email.ToString())
                {
                    AtomModel.Username = Common.UserEmail;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the session up again for the newly selected username. It loads user settings, sets
        /// credentials, reloads the recent and favourite lists, persists the logged-in flag, and
        /// fetches the profile again when Common.HasSubscription is true. Returns false if that
        /// fetch fails or anything throws. Steps already completed are not undone.
        /// </summary>
        private async Task<bool> DoLogin()
        {
            var isFetchedSuccessFully = true;
            try
            {
                Common.LoadUserSettings();
                if (Common.UserSettings != null)
                {
                    // The random bit is generated only once per user settings and reused
                    // afterwards. One byte from the cryptographic generator masked with 1 gives 0
                    // or 1; for example, byte 0xB7 gives 1.
                    if (!Common.UserSettings.IsRandomBitGenerated)
                    {
                        byte[] val = new byte[1];
                        RandomNumberGenerator rnd = RandomNumberGenerator.Create();
                        rnd.GetBytes(val);
                        Common.UserSettings.RandomBit = val[0] & 1;
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                        Common.UserSettings.IsRandomBitGenerated = true;
                    }
                    else
                    {
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                    }
                }

                AtomModel.IsLoggedIn = true;
                // The country list comes from JSON cached in application settings. An empty
                // setting gives an empty list rather than null.
                AtomModel.Countries = string.IsNullOrEmpty(Settings.Default.AllCountries) ? new List<CountryModel>() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<CountryModel>>(Properties.Settings.Default.AllCountries);

                _atomService.SetCredentials();
                await Common.ReadRecentJson();
                await Common.ReadFavoriteJson();

                Settings.Default.IsLoggedInWithAuth = true;
                // Saved immediately, so the logged-in flag persists even if the profile fetch
                // below fails.
                Settings.Default.Save();

                // Clears the cached dedicated IP address before the profile is fetched again
                // below.
                if (AtomModel.Profile.body.DedicatedIpDetail != null)
                {
                    AtomModel.Profile.body.DedicatedIpDetail.ip = null;
                }
                if (Common.HasSubscription)
                {
                    try
                    {
                        AtomModel.Profile = await _dialerToServerService.GetUserProfile();
                    }
                    catch (Exception ex)
                    {
                        // A failed fetch publishes the API-failure error and makes the method
                        // return false. The location, fastest-server and recent-menu flags below
                        // are still set.
                        await _events.PublishOnUIThreadAsync(Common.ErrorMessageForAPIFailure());
                        isFetchedSuccessFully = false;
                    }
                }

                Common.ReloadLocations = true;
                Common.LoadFastestServer = true;
                Common.AddRecentMenuItem(true);
            }
            catch (Exception ex)
            {
                isFetchedSuccessFully = false;
            }
            return isFetchedSuccessFully;
        }

        /// <summary>
        /// Maps each MessageBoxFor case to its dialog. code is appended to the
        /// account-not-available text and defaults to -1 when no response code is passed. The
        /// disabled, inactive and account-not-available dialogs open the provider's site when
        /// answered with OK.
        /// </summary>
        private void ShowMessageBox(MessageBoxFor Type, int code = -1)
        {
            switch (Type)
            {
                case MessageBoxFor.ExpiredUser:
                    var result = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                    // Choosing the secondary button starts another account switch. SwitchUser is
                    // async void, so this call returns at its first await.
                    if (result == MessageBoxResponse.Secondary)
                    {
                        SwitchUser();
                    }
                    break;
                case MessageBoxFor.MultipleVpnUsernames:
                    MessageBoxExtended.Show(Resources.ThereAreMultipeleUsernamesAssociated, Resources.MessageBoxAlertCaption, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK, "", true);
                    break;
                case MessageBoxFor.DisabledUser:
                    var resultDisabled = MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.ChatNow, Resources.NotNow, true);
                    if (resultDisabled == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser("", "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.InActiveUser:
                    var resultInActive = MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK, "", true);
                    if (resultInActive == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser("", "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.AccountNotAvailable:
                    var resultPwdAPIFail = MessageBoxExtended.Show(Resources.AccountNotAvailableMessage + code.ToString(), Resources.MessageBoxSorryCaption, MessageBoxButton.OKCancel, Resources.GARVARENAlert, false, Resources.ContactSupport, Resources.Cancel, true);
                    if (resultPwdAPIFail == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser("", "https://www.provider.example/", true);
                    }
                    break;
                case MessageBoxFor.Problemencountered:
                    MessageBoxExtended.Show(Resources.SomethingwentwrongSwitchUser, Resources.MessageBoxSorryCaption, MessageBoxButton.OK, Resources.GARVARENAlert, false, Resources.OK, "", true);
                    break;
            }
        }

        /// <summary>
        /// Publishes from a thread-pool task that the caller does not wait for, so this returns at
        /// once. The loader state changes when the UI thread processes the message.
        /// </summary>
        private void ShowLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountLoader { ShowSwitchAccountLoader = show });
            });
        }

        /// <summary>
        /// The same fire-and-forget pattern as ShowLoader, for the loader shown while usernames are
        /// being fetched.
        /// </summary>
        private void ShowFetchingUserNamesLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowFetchingUserNamesLoader { ShowFetchingUserNamesLoader = show });
            });
        }

        #endregion Switch Account Methods


        #region Go Routing Commands

        /// <summary>
        /// When the gateway flag that ProcessLoginReply sets in Common is on, a fixed external page
        /// opens. Otherwise the address is built by Common.GenerateLink from a base address.
        /// </summary>
        public void RouteToPaymentInfo()
        {
            if (Common.IsGigaNews)
            {
                BrowserHelper.OpenBrowser("", "https://giganews.com/", true);
                return;
            }

            var link = Common.GenerateLink("https://www.google.com/");
            BrowserHelper.OpenBrowser("", link, true);
        }

        /// <summary>
        /// Branches the same way as RouteToPaymentInfo, but the base passed to GenerateLink is an
        /// OpenID Connect authorization request.
        /// </summary>
        public void RouteToMemberArea()
        {
            if (Common.IsGigaNews)
            {
                BrowserHelper.OpenBrowser("", "https://giganews.com/", true);
                return;
            }

            var link = Common.GenerateLink("https://auth.provider.example/realms/Provider/protocol/openid-connect/auth?client_id=YOUR_CLIENT_ID&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.provider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=YOUR_STATE&code_challenge=YOUR_CODE_CHALLENGE&code_challenge_method=S256");
            BrowserHelper.OpenBrowser("", link, true);

        }

        #endregion

        /// <summary>
        /// Refreshes every bound field from AtomModel.Profile. It first fetches the profile when
        /// fetchFromAPI is set, or when none is cached and Common.HasSubscription is true. A failed
        /// fetch publishes the API-failure error and continues with the cached profile. Without a
        /// profile body, the email, username, subscription and add-on fields keep their previous
        /// values. The Common expired, disabled and inactive flags are recomputed from the status.
        /// </summary>
        private async Task UpdateProfile(bool fetchFromAPI = false)
        {
            #region for checking for grace periods and showing it in UI

            // Defaults for an active account. The status and grace-period checks below switch
            // these.
            GracePeriodVisibility = Visibility.Collapsed;
            ExpiryMessageAndRenewButtonVisibility = Visibility.Collapsed;
            ExpiryDateVisibility = Visibility.Visible;

            var bc = Common.HasSubscription;
            if ((AtomModel.Profile == null && bc) || fetchFromAPI)
            {
                try
                {
                    AtomModel.Profile = await _dialerToServerService.GetUserProfile();
                }
                catch (Exception ex)
                {

                    IsLoading = false;
                    await _events.PublishOnUIThreadAsync(Common.ErrorMessageForAPIFailure());
                }
            }


            IsLoading = false;
            // The displayed user comes from AtomModel.Username, not from the profile. A blank
            // value becomes "--".
            User = AtomModel.Username;

            if (String.IsNullOrWhiteSpace(User))
            {
                User = "--";
            }

            #region user details 

            if (AtomModel.Profile?.body != null)
            {
                if (!String.IsNullOrEmpty(AtomModel.Profile?.body.Email))
                {
                    UserEmail = AtomModel.Profile?.body.Email;
                }
                else
                {
                    UserEmail = "--";
                }
            }

            if (AtomModel.Profile?.body != null)
            {
                if (!String.IsNullOrEmpty(AtomModel.Profile?.body.Username))
                {
                    UserName = AtomModel.Profile?.body.Username;
                }
                else
                {
                    UserName = "--";
                }
            }

            if (AtomModel.Profile?.body != null)
            {
                if (!String.IsNullOrEmpty(AtomModel.Profile?.body?.ClientType))
                {
                    SubscriptionType = char.ToUpper(AtomModel.Profile.body.ClientType[0]) + AtomModel.Profile?.body.ClientType.Substring(1);
                }
                else
                {
                    SubscriptionType = "--";
                }
            }

            if (AtomModel.Profile?.body != null)
            {
                if (!String.IsNullOrEmpty(AtomModel.Profile?.body?.BillingCycle))
                {
                    BillingCycle = char.ToUpper(AtomModel.Profile.body.BillingCycle[0]) + AtomModel.Profile?.body.BillingCycle.Substring(1);
                }
                else
                {
                    BillingCycle = "--";
                }
            }

            if (AtomModel.Profile?.body != null)
            {
                if (!String.IsNullOrEmpty(AtomModel.Profile?.body?.Status))
                {
                    SubscriptionStatus = char.ToUpper(AtomModel.Profile.body.Status[0]) + AtomModel.Profile?.body.Status.Substring(1);
                    // Only an exact "Expired" status shows the renew prompt. Each flag is
                    // recomputed on every refresh, so an account that is no longer expired clears
                    // it.
                    if (AtomModel.Profile?.body.Status == UserStatusCode.Expired.ToString())
                    {
                        Common.IsExpiredUser = true;
                        ExpiryMessageAndRenewButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        Common.IsExpiredUser = false;
                    }

                    if (AtomModel.Profile?.body.Status == UserStatusCode.Disabled.ToString())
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
                }

                else
                {
                    SubscriptionStatus = "--";
                }

                // The grace period overrides the expired view: the expiry date and renew prompt
                // are hidden, and the remaining days are padded to two digits, so 5 shows as "05".
                if (AtomModel.Profile?.body != null && AtomModel.Profile.body.GracePeriod)
                {
                    try
                    {
                        ExpiryDateVisibility = Visibility.Collapsed;
                        ExpiryMessageAndRenewButtonVisibility = Visibility.Collapsed;
                        GracePeriodVisibility = Visibility.Visible;
                        RemainingDaysTxt = AtomModel.Profile?.body.DaysRemaining.ToString("00") + " " + Resources.RemainingDaysText;
                    }
                    catch
                    { }
                }
            }
            #endregion user details

            #region for active addon details display

            // Unlike the switch path, a null ActiveAddons list here leaves the previous Addons
            // collection in place.
            var addonIndex = 1;
            if (AtomModel.Profile?.body?.ActiveAddons != null)
            {
                foreach (ActiveAddon addon in AtomModel.Profile?.body.ActiveAddons)
                {
                    addon.AddonText_AutomationId = "addon_" + addonIndex;
                    addonIndex++;
                }
                Addons = new BindableCollection<ActiveAddon>(AtomModel.Profile?.body.ActiveAddons);
            }

            GetDedicatedIPAddon = true;
            GetPortForwordingAddon = true;
            IsPasswordManager = false;
            if (Addons != null && Addons.Count > 0)
            {
                foreach (var item in Addons)
                {
                    try
                    {
                        if (item != null)
                        {
                            var success = DateTimeOffset.TryParse(item.Expiry, out var expDate);
                            if (success)
                            {
                                item.Expiry = expDate.ToString("dd MMMM, yyyy");
                            }
                            else
                            {
                                item.Expiry = "--";
                            }

                            if (success)
                            {
                                item.AddonText = item.Title + " (" + Resources.AddOnExpiresOn + " " + expDate.ToString("dd MMMM, yyyy") + ")";
                            }
                            else
                            {
                                item.AddonText = item.Title ?? "";
                            }

                            if (item.Slug.Contains(_dedicatedIPKey) && GetDedicatedIPAddon)
                            {
                                GetDedicatedIPAddon = false;
                            }

                            if (item.Slug.Contains(_portForwardingKey) && GetPortForwordingAddon)
                            {
                                GetPortForwordingAddon = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        item.Expiry = "--";
                    }
                }
            }
            #endregion for active addon details display

            #region for expiry date 

            try
            {
                // Uses ?. on body, so a missing body gives null and then "--" without reaching the
                // catch.
                Expiry = AtomModel.Profile?.body?.ExpiryDate;
                if (DateTimeOffset.TryParse(Expiry, out var expDate))
                {
                    Expiry = expDate.ToString("dd MMMM, yyyy");
                }
                else
                {
                    Expiry = "--";
                }
            }
            catch (Exception ex)
            {
                Expiry = "--";
            }

            #endregion

            #region for account switch 

            // Set only when more than one VPN username is cached. A single entry or a null list
            // leaves IsSwitchUser as it was.
            if (Common.VpnUsernames?.Count() > 1)
            {
                IsSwitchUser = true;
            }

            #endregion 

            HideAddonButtonsForExpireAndGracePeriodUser();

            #endregion
        }


        async Task<string> GetToken()
        {
            var authToken = await AuthTokenHelper.GetAuthToken();
            return authToken.Token;
        }

        /// <summary>
        /// Clears both add-on flags when the profile or body is missing, or when the client type is
        /// blank or contains "trial", or the status is blank or contains "expired". Contains is
        /// ordinal and case-sensitive here.
        /// </summary>
        private void HideAddonButtonsForExpireAndGracePeriodUser()
        {
            if (AtomModel.Profile == null || AtomModel.Profile.body == null
            || Extensions.IsStringNullorEmptyorWhitespace(AtomModel.Profile.body.ClientType)
            || AtomModel.Profile.body.ClientType.Contains("trial")
            || Extensions.IsStringNullorEmptyorWhitespace(AtomModel.Profile.body.Status)
            || AtomModel.Profile.body.Status.Contains("expired"))
            {
                GetDedicatedIPAddon = false;
                GetPortForwordingAddon = false;
            }             

        }

        #region DeleteAccount 

        /// <summary>
        /// Requests account deletion by creating a support ticket through the dialer service.
        /// Success needs response code 200 and a body status of "success" in any case. Anything
        /// else, including an exception, shows the generic error message.
        /// </summary>
        public async void DeleteAccount()
        {
            try
            {
                var result = await _dialerToServerService.CreateTicketInZendesk("Request for Account deletion");

                if (result != null && result.header.response_code == 200 && result.body.status.ToLower() == "success")
                {
                    MessageBoxExtended.Show(Resources.DeleteRequestCreated, Resources.DeleteTicketHeading, MessageBoxButton.OK, "", false, "", Resources.OK, true);
                }
                else
                {
                    MessageBoxExtended.Show(Resources.ErrorMsg, Resources.GARVARENAlert, MessageBoxButton.OK, "", false, "", Resources.OK, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxExtended.Show(Resources.ErrorMsg, Resources.GARVARENAlert, MessageBoxButton.OK, "", false, "", Resources.OK, true);
            }
        }
        #endregion


        #region Logout 
        /// <summary>
        /// Only publishes the logout request; this view model changes no state itself.
        /// </summary>
        public void Logout()
        {
            _events?.PublishOnUIThread(new OnLogoutAttemptMessage { IsLogoutUser = true });
        }

        #endregion Logout

        #region IHandler  Handle method 
        /// <summary>
        /// Only the current instance reacts. It reloads the profile from the API while the fetching
        /// loader is shown. For a dedicated IP add-on it also publishes OnUpdateDedicatedIP after
        /// the refresh has completed.
        /// </summary>
        public async void Handle(RefreshAddonDetails message)
        {
            if (this == _lastInitiatedModel)
            {
                ShowFetchingUserNamesLoader(true);
                await UpdateProfile(fetchFromAPI: true);
                if (message.AddonType == SubscriptionAddonType.DedicatedIP)
                {
                    await _events.PublishOnUIThreadAsync(new OnUpdateDedicatedIP());
                }
                ShowFetchingUserNamesLoader(false);
            }
        }

        /// <summary>
        /// Lets other parts of the app start an account switch through the aggregator. Only the
        /// current instance handles it, so one switch starts per message.
        /// </summary>
        public void Handle(OnShowSwitchAccountRequest message)
        {
            if (this == _lastInitiatedModel)
            {
                SwitchUser();
            }
        }
        #endregion

    }
}
