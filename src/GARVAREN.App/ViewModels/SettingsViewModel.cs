/*
 * Backs the settings screen. On activation it copies the saved user settings into bindable
 * properties, each limited by the allowed-settings flags. Each setter writes its value back to
 * Common.UserSettings, mirrors it into AtomModel where that applies, and saves. While
 * IsLoadingSettings and SettingViewLoad are raised during OnActivate, the setters skip the
 * connection checks and confirmation dialogs they show when the user changes a value. Choosing a
 * protocol reloads the country and city lists synchronously, after waiting for the background
 * reload that OnActivate starts, and may offer to reconnect. Choices of a specific location and of
 * split-tunnel apps arrive as event-aggregator messages handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using GARVAREN.App.Extension;
using GARVAREN.App.Interface;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Core.Interfaces;
using GARVAREN.Descifrar;
using GARVAREN.Entity;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;
using GARVAREN.Service.Services;
using Common = GARVAREN.Service.Helper.Common;
using static GARVAREN.App.Properties.Settings;

namespace GARVAREN.App.ViewModels
{
	/// <summary>
	/// The three IHandle interfaces take location, application and tray-notification messages from
	/// the event aggregator; they are delivered only after the constructor subscribes this
	/// instance.
	/// </summary>
	public class SettingsViewModel : ConnectionStatus, IHandle<OnSelectSpecificLocation>, IHandle<OnSelectSpecificApplication>, IHandle<OnChangeShowMinimizeToTrayNotificationSetting>
    {
        #region Property

        private IEventAggregator _events;
        private IAtomService _atomService;
        private UpdateViewModel _updateViewModel;
        private ICommonProperties _commonProperties;
        private CountriesConnectViewModel _countriesConnectViewModel;
        /// <summary>
        /// Starts as a completed task, so the Wait in the SelectedProtocol setter returns at once
        /// if a protocol is chosen before OnActivate has started any reload.
        /// </summary>
        private Task _locationsReload = Task.CompletedTask;
        public QuickConnectViewModel QuickConnectViewModel { get; }
        /// <summary>
        /// Static pass-through to the shared allowed-settings model. It decides which tabs are
        /// visible and forces disallowed features to false when values are loaded.
        /// </summary>
        public static AllowedSettingsModel AllowedSettings => Common.AllowedSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the menu entry's name, image and automation id. All collaborators come from the
        /// container; nothing is loaded here, because values are read in OnActivate.
        /// </summary>
        public SettingsViewModel(QuickConnectViewModel quickConnectViewModel, CountriesConnectViewModel countriesConnectViewModel, IEventAggregator events,
            IAtomService atomService, UpdateViewModel updateViewModel, ICommonProperties commonProperties)
        {
            UnreadNotificationCount = string.Empty;
            DisplayName = "ic_menu_settings";
            // DisplayName doubles as the resource key for the menu icon; the "as" cast yields null
            // if the resource is missing or not a DrawingImage.
            DisplayImage = Application.Current.Resources[DisplayName] as System.Windows.Media.DrawingImage;
            DisplayItemName = Resources.PreferencesMenuText;
            _events = events;
            AutomationId = "ic_settings_menu";
            _atomService = atomService;
            _updateViewModel = updateViewModel;
            _countriesConnectViewModel = countriesConnectViewModel;
            QuickConnectViewModel = quickConnectViewModel;
            _commonProperties = commonProperties;
            // Subscribing registers the Handle methods; without it the location, application and
            // tray-notification messages would not reach this view model.
            _events.Subscribe(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads false whenever the General tab is hidden, whatever the stored flag says, so no
        /// hidden tab can appear selected.
        /// </summary>
        public bool IsFirstItemSelected
        {
            get { return IsGeneralTabVisible && _IsFirstItemSelected; }
            set
            {
                _IsFirstItemSelected = value;
                NotifyOfPropertyChange(() => IsFirstItemSelected);
            }
        }

        /// <summary>
        /// When General is hidden, Protocol becomes the first tab, so it counts as selected
        /// whenever it is visible. Otherwise the current tab index decides.
        /// </summary>
        public bool IsProtocolSelected
        {
            get 
            { 
                if (!IsGeneralTabVisible)
                    return IsProtocolTabVisible;
                return CustomSelectedItemIndex == (int)Entity.Enums.SettingsTab.Protocol; 
            }
        }

        /// <summary>
        /// Falls back the same way. For example, with General and Protocol hidden and Advanced
        /// visible, this reads true whatever CustomSelectedItemIndex holds.
        /// </summary>
        public bool IsSplitSelected
        {
            get 
            { 
                if (!IsGeneralTabVisible && !IsProtocolTabVisible)
                    return IsAdvancedTabVisible;
                return CustomSelectedItemIndex == (int)Entity.Enums.SettingsTab.Split; 
            }
        }

        /// <summary>
        /// Language is selected by default only when all three earlier tabs are hidden; otherwise
        /// it must match the current tab index.
        /// </summary>
        public bool IsLanguageSelected
        {
            get
            {
                if (!IsGeneralTabVisible && !IsProtocolTabVisible && !IsAdvancedTabVisible)
                    return IsLanguageTabVisible;
                return CustomSelectedItemIndex == (int)Entity.Enums.SettingsTab.Language;
            }
        }

        /// <summary>
        /// The General tab shows when at least one of its five allowed flags is set.
        /// </summary>
        public bool IsGeneralTabVisible
        {
            get
            {
                return (AllowedSettings.AutoConnect ||
                        AllowedSettings.AutoLaunch ||
                        AllowedSettings.AutoUpdate ||
                        AllowedSettings.ShowNotifications ||
                        AllowedSettings.ClearAllPreferences);
            }
        }

        public bool IsProtocolTabVisible
        {
            get
            {
                return AllowedSettings.AutomaticProtocol || AllowedSettings.ManualProtocol;
            }
        }

        public bool IsAdvancedTabVisible
        {
            get
            {
                return AllowedSettings.IKS || AllowedSettings.SplitTunneling;
            }
        }

        public bool IsLanguageTabVisible
        {
            get
            {
                return AllowedSettings.Language;
            }
        }

        public string SelectedLocationFlag
        {
            get => _selectedlocationflag;
            set
            {
                _selectedlocationflag = value;
                NotifyOfPropertyChange(() => SelectedLocationFlag);
            }
        }

        /// <summary>
        /// Runs each time the screen is activated. It loads every toggle from the saved settings
        /// under the loading flags, builds the protocol and auto-connect option lists, and then
        /// clears the flags so later user changes go through the guarded setters.
        /// </summary>
        protected override async void OnActivate()
        {
            // Raised first so the IsSplitEnable setter below skips its connected-VPN check while
            // values are being loaded.
            SettingViewLoad = true;

            // A null Applications collection counts as "has apps" through the ?? true, so only an
            // existing empty collection turns split tunnelling off here.
            if (IsSplitEnable && !(Applications?.Any() ?? true))
                IsSplitEnable = false;

            // SettingsTabIndex is -1 when no tab was requested and 0 for the first tab; both
            // values satisfy < 1, so the first item is selected in either case.
            IsFirstItemSelected = IsGeneralTabVisible && Common.SettingsTabIndex < 1;

            // A requested tab index is used once and then reset to -1, so the next activation
            // opens on the default tab.
            if (Common.SettingsTabIndex != -1)
            {
                CustomSelectedItemIndex = Common.SettingsTabIndex;
                Common.SettingsTabIndex = -1;
            }
            // Marks this screen as the active tab and clears any error banner left by another
            // screen.
            AtomModel.ActiveTab = TabScreen.GARVARENSetting;
            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
            IsLoading = true;

            // Opens the current user's Run key writable. If a value named after the executable
            // exists, IsRunAtStartup is set to true, and its setter calls Common.RunAtStartup. If
            // no such value exists, the property keeps its previous value.
            if (AllowedSettings.AutoLaunch)
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    if (key.GetValue(Common.ExeName) != null)
                        IsRunAtStartup = true;
                }
            }

            // The language list is rebuilt on every activation, so IsSelected reflects the
            // persisted language each time.
            BindAppLanguages();
            // From here until it is cleared, the guarded setters skip their connection checks and
            // dialogs, so loading values cannot pop up warnings.
            IsLoadingSettings = true;
            // A feature that is not allowed is forced to false. Because these setters also save,
            // the false value is written back to the user settings.
            IsAutoConnect = AllowedSettings.AutoConnect ? Common.UserSettings.AutoConnect : false;
            IsShowMinimizeToTrayNotification = Common.UserSettings.IsShowMinimizeToTrayNotification;
            IsShowAlerts = AllowedSettings.ShowNotifications ? Common.UserSettings.ShowAlerts : false;
            IsLocalLanEnabled = Common.UserSettings.IsLocalLanEnabled;
            IsIksEnable = AllowedSettings.IKS ? Common.UserSettings.IsIksEnable : false;
			// Automatic not allowed gives false. Automatic allowed but manual not allowed gives
			// true. Only when both are allowed does the user's saved choice apply.
			IsAutomaticProtocol = AllowedSettings.AutomaticProtocol ? (AllowedSettings.ManualProtocol ? Common.UserSettings.IsAutomaticProtocol : true) : false;
            IsConnectToFallback = AllowedSettings.ConnectToFallback ? Common.UserSettings.IsConnectToFallback : false;
            IsShowPingValues = Common.UserSettings.IsShowPingValues;
            IsEnableNetworkAnalysis = Common.UserSettings.IsEnableNetworkAnalysis;

            // Uses the cached protocol list when it has entries, otherwise fetches it. All four
            // protocols must be present: First throws InvalidOperationException if any name is
            // missing, and the add order fixes the order shown in the list.
            var mainProtocols = AtomModel.Protocols?.Count > 0 ? AtomModel.Protocols : await _atomService.GetProtocols();
            var allProtocol = new List<ProtocolModel>();
            allProtocol.Add(mainProtocols.First(x => x.Name.ToLower() == "ikev2"));
            allProtocol.Add(mainProtocols.First(x => x.Name.ToLower() == "wireguard"));
            allProtocol.Add(mainProtocols.First(x => x.Name.ToLower() == "udp"));
            allProtocol.Add(mainProtocols.First(x => x.Name.ToLower() == "tcp"));
            Protocols = allProtocol;

            // The ??= builds the three options only once per instance; later activations reuse the
            // same list.
            AutoConnectOptions ??= new List<AutoConnectOptionModel>
            {
                new AutoConnectOptionModel
                {
                    // Ids 1 to 3 follow the list order. Name and OptionSlug both hold the enum's
                    // description text, which is what the saved option is matched against.
                    Id = 1,
                    DisplayName = Properties.Resources.AutoConnectOptionRecommendedLocation,
                    Name = AutoConnectOption.FastestLocation.GetEnumDescription(),
                    OptionSlug = AutoConnectOption.FastestLocation.GetEnumDescription(),
                    IsActive = true
                },
                new AutoConnectOptionModel
                {
                    Id = 2,
                    DisplayName = Properties.Resources.AutoConnectOptionRecentlyConnected,
                    Name = AutoConnectOption.RecentlyConnected.GetEnumDescription(),
                    OptionSlug = AutoConnectOption.RecentlyConnected.GetEnumDescription(),
                    IsActive = true
                },
                new AutoConnectOptionModel
                {
                    Id = 3,
                    DisplayName = Properties.Resources.AutoConnectOptionSpecificLocation,
                    Name = AutoConnectOption.SpecificLocation.GetEnumDescription(),
                    OptionSlug = AutoConnectOption.SpecificLocation.GetEnumDescription(),
                    IsActive = true
                }
            };
            // The saved option is matched by name, ignoring case; an unmatched name leaves the
            // selection null.
            SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedAutoConnectOption.Name.ToLower());
            // In automatic mode the ikev2 entry is stored as the selected protocol. Setting
            // IsAutomaticProtocol again re-runs its setter under the loading flag, which resets
            // the protocol selection to automatic without any dialog.
            if (IsAutomaticProtocol)
            {
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == "ikev2");
                IsAutomaticProtocol = true;
            }
            else
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedProtocol.Name?.ToLower());

            // The saved app list is created if absent, so the collection below always wraps a real
            // list.
            if (Common.UserSettings.SelectedApps == null)
            {
                Common.UserSettings.SelectedApps = new List<ApplicationListModel>();
            }
            // The Applications setter copies the collection back into the saved settings and
            // AtomModel and saves, even during load.
            Applications = new BindableCollection<ApplicationListModel>(Common.UserSettings.SelectedApps);

            // Set after Applications so the split flag is evaluated against the freshly loaded app
            // list.
            IsSplitEnable = AllowedSettings.SplitTunneling ? Common.UserSettings.IsSplitEnable : false;
            // Clearing both flags ends the load; from now on the setters apply their connection
            // checks and confirmation dialogs.
            IsLoading = false;
            IsLoadingSettings = false;
            SettingViewLoad = false;
            // Reloads the country and city lists for the saved protocol on a worker thread. A null
            // protocol passes a null name. The SelectedProtocol setter waits on this task before
            // loading lists of its own.
            _locationsReload = Task.Run(() =>
            {
                AtomModel.Countries = _atomService.GetAtomCountriesByProtocolSync(Common.UserSettings.SelectedProtocol?.Name);
                AtomModel.Cities = _atomService.GetCitiesByProtocolSync(Common.UserSettings.SelectedProtocol?.Name);
            });
            // Reading this property checks the saved auto-connect location against the location
            // lists, may replace it with the fastest location, and saves.
            NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
        }

        /// <summary>
        /// Repeats the empty-app-list check once the view exists. SettingViewLoad is false by then,
        /// so while the VPN is connected or connecting (and IsFromWireGuard is false) the setter
        /// shows the disconnect dialog and keeps split enabled.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            if (IsSplitEnable && !(Applications?.Any() ?? true))
                IsSplitEnable = false;
        }

        /// <summary>
        /// EnableControls is the inverse of this flag, so both are raised together to enable or
        /// disable the inputs.
        /// </summary>
        public bool IsLoading
        {
            get {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => EnableControls);
            }
        }

        public bool IsFromWireGuard
        {
            get
            {
                return _isFromWireGuard;
            }
            set
            {
                _isFromWireGuard = value;
                NotifyOfPropertyChange(() => IsFromWireGuard);
            }
        }

        /// <summary>
        /// Leaves the protocol and language sub-views; IsParentGridVisible is left as it is.
        /// </summary>
        public void BackButton()
        {
            IsProtocolViewSelected = false;
            IsLanguageViewSelected = false;
            NotifyOfPropertyChange(() => IsLanguageViewSelected);
        }

        private bool _isParentGridVisible = true;

        public bool IsParentGridVisible
        {
            get
            {
                return _isParentGridVisible;
            }
            set
            {
                _isParentGridVisible = value;
                NotifyOfPropertyChange(() => IsParentGridVisible);
            }
        }

        public bool IsProtocolViewSelected
        {
            get
            {
                return _IsProtocolViewSelected;
            }
            set
            {
                _IsProtocolViewSelected = value;
                NotifyOfPropertyChange(() => IsProtocolViewSelected);
            }
        }

        /// <summary>
        /// Toggles the protocol sub-view and hides the parent grid while it is shown.
        /// </summary>
        public void OnProtocolChangedClick()
        {
            IsProtocolViewSelected = !IsProtocolViewSelected;
            IsParentGridVisible = false;
            NotifyOfPropertyChange(() => IsProtocolViewSelected);
        }

        public bool IsLanguageViewSelected
        {
            get { return _IsLanguageViewSelected; }
            set
            {
                _IsLanguageViewSelected = value;
                NotifyOfPropertyChange(() => IsLanguageViewSelected);
            }
        }

        public void OnLanguageViewClick()
        {
            IsLanguageViewSelected = !IsLanguageViewSelected;
            NotifyOfPropertyChange(() => IsLanguageViewSelected);
        }

        private BindableCollection<ApplicationListModel> _applications = new BindableCollection<ApplicationListModel>();

        /// <summary>
        /// The setter copies the collection into a new list in the saved settings and hands that
        /// same list to AtomModel.SelectedAppsForSplit before saving. The value must not be null,
        /// because ToList throws on null.
        /// </summary>
        public BindableCollection<ApplicationListModel> Applications
        {
            get => _applications;
            set
            {
                _applications = value;
                NotifyOfPropertyChange(() => Applications);
                Common.UserSettings.SelectedApps = value.ToList();
                AtomModel.SelectedAppsForSplit = Common.UserSettings.SelectedApps;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Reads CurrentVersion and then CurrentBuild under the local machine key. For example,
        /// CurrentVersion "6.3" fails the integer parse and the check falls through to the build,
        /// where "19045" is at least 10240 and gives true. A missing key or unparsable values give
        /// false.
        /// </summary>
        bool IsWindows10OrHigher()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key != null)
                {
                    string version = key.GetValue("CurrentVersion")?.ToString();
                    string build = key.GetValue("CurrentBuild")?.ToString();

                    if (!string.IsNullOrEmpty(version) && int.TryParse(version, out int majorVersion))
                    {
                        if (majorVersion >= 10) return true;
                    }

                    if (!string.IsNullOrEmpty(build) && int.TryParse(build, out int buildNumber))
                    {
                        if (buildNumber >= 10240 || buildNumber >= 22000) return true;
                    }
                }
            }
            return false;
        }

        private bool _IsFirstItemSelected = true;

        /// <summary>
        /// The getter queries the registry on every read rather than returning a stored value.
        /// </summary>
        public bool IsSplitTunnelingVisible
        {
            get
            {
                return IsWindows10OrHigher();
            }
            set
            {
                _isSplitTunnelingVisible = value;
                NotifyOfPropertyChange(() => IsSplitTunnelingVisible);
            }
        }

        /// <summary>
        /// The setter applies the startup registration at once through Common.RunAtStartup,
        /// including when OnActivate or ClearPreference sets it.
        /// </summary>
        public bool IsRunAtStartup
        {
            get
            {
                return _isRunAtStartUp;
            }
            set
            {
                _isRunAtStartUp = value;
                NotifyOfPropertyChange(() => IsRunAtStartup);
                Common.RunAtStartup(_isRunAtStartUp);
            }
        }

        public bool IsLoadingSettings
        {
            get
            {
                return _isLoadingSettings;
            }
            set
            {
                _isLoadingSettings = value;
                NotifyOfPropertyChange(() => IsLoadingSettings);
            }
        }

        public string SelectedLocation
        {
            get => _selectedlocation;
            set
            {
                _selectedlocation = value;
                NotifyOfPropertyChange(() => SelectedLocation);
            }
        }

        /// <summary>
        /// Field initialisers read the static settings when the instance is constructed; OnActivate
        /// reloads them later.
        /// </summary>
        private bool _isIksEnable = AllowedSettings.IKS ? Common.UserSettings.IsIksEnable : false;

        /// <summary>
        /// The getter also pushes the value into AtomModel, so every binding read keeps AtomModel
        /// in step. Outside loading, a change while the VPN is connected or connecting shows a
        /// caution dialog and keeps the old value.
        /// </summary>
        public bool IsIksEnable
        {
            get
            {
                AtomModel.IsIksEnable = _isIksEnable;
                return _isIksEnable;
            }

            set
            {
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        ShowDisconnectVPNMetroWindow(Properties.Resources.IKSDisconnectVPN, Properties.Resources.Caution);
                        return;
                    }
                }

                _isIksEnable = value;
                NotifyOfPropertyChange(() => IsIksEnable);
                Common.UserSettings.IsIksEnable = _isIksEnable;
                AtomModel.IsIksEnable = Common.UserSettings.IsIksEnable;
                Common.SaveSettings(true);
            }
        }

        private bool _isEnableNetworkAnalysis = Common.UserSettings.IsEnableNetworkAnalysis;

        /// <summary>
        /// Also mirrored into AtomModel on each read. This setter has no connection guard, so it
        /// applies immediately.
        /// </summary>
        public bool IsEnableNetworkAnalysis
        {
            get
            {
                AtomModel.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                return _isEnableNetworkAnalysis;
            }

            set
            {
                _isEnableNetworkAnalysis = value;
                NotifyOfPropertyChange(() => IsEnableNetworkAnalysis);
                AtomModel.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                Common.UserSettings.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                Common.SaveSettings(true);
            }
        }

        public bool Is64BitOS
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        private bool _IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;

        /// <summary>
        /// The getter reads the saved setting rather than the backing field, so the value shown
        /// always comes from Common.UserSettings.
        /// </summary>
        public bool IsSameExperienceCheckEnable
        {
            get
            {
                AtomModel.IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;
                return Common.UserSettings.IsSameExperienceCheckEnable;
            }

            set
            {
                // Outside loading, a change while the VPN is connected or connecting is refused
                // with a warning.
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        ShowDisconnectVPNMetroWindow(Properties.Resources.SettingsDisconnectVPN, Properties.Resources.Warning);
                        return;
                    }
                }

                _IsSameExperienceCheckEnable = value;
                // RandomBit follows the flag as 1 or 0 in both AtomModel and the saved settings.
                if (_IsSameExperienceCheckEnable)
                {
                    AtomModel.RandomBit = 1;
                    Common.UserSettings.RandomBit = 1;

                }
                else
                {
                    AtomModel.RandomBit = 0;
                    Common.UserSettings.RandomBit = 0;
                }
                NotifyOfPropertyChange(() => IsSameExperienceCheckEnable);
                Common.UserSettings.IsSameExperienceCheckEnable = _IsSameExperienceCheckEnable;
                AtomModel.IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Shared by the guarded setters to show a single-button alert with the given message and
        /// caption.
        /// </summary>
        public void ShowDisconnectVPNMetroWindow(string message, string caption)
        {
            MessageBoxExtended.Show(message,
                caption,
                MessageBoxButton.OK,
                Properties.Resources.GARVARENAlert, false, Properties.Resources.OK,
                "", true, false, false, false, false, false, false);
        }

        public void ShowSplitProtocolWarningWindow()
        {
            MessageBoxExtended.Show(Properties.Resources.splitenableprotocolwarning,
                "Alert",
                MessageBoxButton.OK,
                Properties.Resources.GARVARENAlert, true, Properties.Resources.OK,
                "", true, false, false, false, false, false, false);
        }

        private bool _isAutoConnect = Common.UserSettings.AutoConnect;

        /// <summary>
        /// Raising the two derived properties makes the view re-read them; reading
        /// IsEnableSpecificLocationSelection also re-checks and saves the auto-connect location.
        /// </summary>
        public bool IsAutoConnect
        {
            get { return _isAutoConnect; }
            set
            {
                _isAutoConnect = value;
                NotifyOfPropertyChange(() => IsAutoConnect);
                NotifyOfPropertyChange(() => IsEnableAutoConnectOption);
                NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
                Common.UserSettings.AutoConnect = _isAutoConnect;
                Common.SaveSettings(true);
            }
        }

        private bool _isShowMinimizeToTrayNotification = Common.UserSettings.IsShowMinimizeToTrayNotification;

        public bool IsShowMinimizeToTrayNotification
        {
            get
            {
                return _isShowMinimizeToTrayNotification;
            }
            set
            {
                _isShowMinimizeToTrayNotification = value;
                NotifyOfPropertyChange(() => IsShowMinimizeToTrayNotification);
                Common.UserSettings.IsShowMinimizeToTrayNotification = _isShowMinimizeToTrayNotification;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// The setter saves the value but raises no change notification.
        /// </summary>
        private int _numberOfSessions = Common.UserSettings.NumberOfSessions;

        public int NumberOfSessions
        {
            get { return _numberOfSessions; }
            set
            {
                _numberOfSessions = value;
                Common.UserSettings.NumberOfSessions = _numberOfSessions;
                Common.SaveSettings(true);
            }
        }

        private bool _isShowAlerts = Common.UserSettings.ShowAlerts;

        public bool IsShowAlerts
        {
            get { return _isShowAlerts; }
            set
            {
                _isShowAlerts = value;
                NotifyOfPropertyChange(() => IsShowAlerts);
                Common.UserSettings.ShowAlerts = _isShowAlerts;
                Common.SaveSettings(true);
            }
        }

        private bool _isLocalLanEnabled = Common.UserSettings.IsLocalLanEnabled;

        public bool IsLocalLanEnabled
        {
            get { return _isLocalLanEnabled; }
            set
            {
                _isLocalLanEnabled = value;
                NotifyOfPropertyChange(() => IsLocalLanEnabled);
                Common.UserSettings.IsLocalLanEnabled = _isLocalLanEnabled;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// IsEnableAutoConnectOption returns IsAutoConnect, so this negates the current
        /// auto-connect value.
        /// </summary>
        public void OnAutoConnectClick()
        {
            IsAutoConnect = !IsEnableAutoConnectOption;
            NotifyOfPropertyChange(() => IsEnableAutoConnectOption);
        }

        /// <summary>
        /// Each click handler toggles through the property setter so its guards apply. The extra
        /// notification makes the bound control re-read the stored value even when the setter
        /// returned early without raising it.
        /// </summary>
        public void OnIKSClick()
        {
            IsIksEnable = !IsIksEnable;
            NotifyOfPropertyChange(() => IsIksEnable);
        }

        public void OnConnectToFallbackClick()
        {
            IsConnectToFallback = !IsConnectToFallback;
            NotifyOfPropertyChange(() => IsConnectToFallback);
        }

        public void OnRunAtStartupClick()
        {
            IsRunAtStartup = !IsRunAtStartup;
            NotifyOfPropertyChange(() => IsRunAtStartup);
        }

        public void OnSplitEnableClick()
        {
            IsSplitEnable = !IsSplitEnable;
            NotifyOfPropertyChange(() => IsSplitEnable);
        }

        public void OnShowAlertClick()
        {
            IsShowAlerts = !IsShowAlerts;
            NotifyOfPropertyChange(() => IsShowAlerts);
        }

        public void OnAutoUpdateClick()
        {
            IsAutoUpdate = !IsAutoUpdate;
            NotifyOfPropertyChange(() => IsAutoUpdate);
        }

        /// <summary>
        /// Auto-update is stored in the application settings (Default), not in Common.UserSettings,
        /// and is false when the feature is not allowed.
        /// </summary>
        private bool _isAutoUpdate = AllowedSettings.AutoUpdate ? Default.AutoUpdate : false;

        public bool IsAutoUpdate
        {
            get
            {
                return _isAutoUpdate;
            }
            set
            {
                _isAutoUpdate = value;
                NotifyOfPropertyChange(() => IsAutoUpdate);
                // Persists the new value to Default immediately.
                AutoUpdate();
            }
        }

        private bool _isShowPingValues = Common.UserSettings.IsShowPingValues;

        public bool IsShowPingValues
        {
            get
            {
                return _isShowPingValues;
            }
            set
            {
                _isShowPingValues = value;
                Common.UserSettings.IsShowPingValues = value;
                Common.SaveSettings(true);
                NotifyOfPropertyChange(() => IsShowPingValues);
            }
        }

        private bool _isSplitEnable;

        /// <summary>
        /// The getter mirrors into AtomModel on each read. Outside loading, a change while
        /// connected or connecting is refused unless IsFromWireGuard is set.
        /// </summary>
        public bool IsSplitEnable
        {
            get
            {
                AtomModel.IsSplitEnable = _isSplitEnable;
                return _isSplitEnable;
            }

            set
            {
                if (!SettingViewLoad && !IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        if (!IsFromWireGuard)
                        {
                            ShowDisconnectVPNMetroWindow(Properties.Resources.SettingsDisconnectVPN, Properties.Resources.Caution);
                            return;
                        }
                    }
                }
                _isSplitEnable = value;
                NotifyOfPropertyChange(() => IsSplitEnable);
                Common.UserSettings.IsSplitEnable = _isSplitEnable;
                Common.SaveSettings(true);
                AtomModel.IsSplitEnable = Common.UserSettings.IsSplitEnable;
            }
        }

        /// <summary>
        /// Raised by OnActivate while values load. It also makes the SelectedProtocol setter skip
        /// its list reload.
        /// </summary>
        public bool SettingViewLoad { get; set; }

        public void AutoUpdate()
        {
            Default.AutoUpdate = IsAutoUpdate;
            Default.Save();
        }

        /// <summary>
        /// The launcher is resolved lazily; the null-conditional skips the call if the container
        /// returns none.
        /// </summary>
        public void ViewAcknowledgements()
        {
            BrowserLauncher?.OpenURL("https://downloads.example/apps/windows/acknowledgements.html", true);
        }

        /// <summary>
        /// Refused while connected or connecting, so the guarded setters below pass. After the user
        /// confirms, each toggle is reset through its setter, so each saves. Common.ClearPreference
        /// then resets the stored settings, and the protocol and auto-connect selection are re-read
        /// from them.
        /// </summary>
        public async void ClearPreference()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(Properties.Resources.SettingsDisconnectVPN,
                    Properties.Resources.Warning,
                    MessageBoxButton.OK,
                    Properties.Resources.GARVARENAlert, false, Properties.Resources.OK,
                    "", true, false, false, false, false, false, false);
                return;
            }
            var result = MessageBoxExtended.Show(Properties.Resources.ClearPreferenceMessage,
                Properties.Resources.ClearPreference,
                MessageBoxButton.YesNo,
                Properties.Resources.GARVARENAlert, true, Properties.Resources.Clear,
                Properties.Resources.Cancel, true, false, false, false, false, false, false);
            // Only an OK result from the two-button dialog clears the preferences; any other
            // result leaves everything unchanged.
            if (result == MessageBoxResult.OK)
            {
                IsRunAtStartup = true;
                IsAutoConnect = false;
                IsShowMinimizeToTrayNotification = true;
                IsShowAlerts = true;
                IsLocalLanEnabled = false;
                // Auto-update and IKS reset to true only when the feature is allowed; otherwise
                // they reset to false.
                IsAutoUpdate = AllowedSettings.AutoUpdate ? true : false;
                IsIksEnable = AllowedSettings.IKS ? true : false;
                IsAutomaticProtocol = true;
                IsConnectToFallback = true;
                IsSplitEnable = false;
                IsEnableNetworkAnalysis = false;
                IsShowPingValues = true;
                IsFriendReffered = false;
                DoAchieved = 0;
                IsFeedbackGiven = false;
                LastConnected = "";
                ConnectedCountry = "";
                Applications = new BindableCollection<ApplicationListModel>();
                await Common.ClearPreference();
                // Re-applies the protocol from the reset settings through the setter.
                // SettingViewLoad is false here, so the location lists are reloaded for it.
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedProtocol.Name?.ToLower());
                SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedAutoConnectOption.Name.ToLower());
                // Removes the recent-location entries from the tray and tells other view models to
                // clear their country-related state.
                Common.RemoveRecentsFromTrayOnLogout();
                await _events.PublishOnUIThreadAsync(new OnClearPreference { ClearCountryViewModelProps = true });
            }
        }

        private List<ProtocolModel> _protocols;

        public List<ProtocolModel> Protocols
        {
            get { return _protocols; }
            set
            {
                _protocols = value;
                NotifyOfPropertyChange(() => Protocols);
            }
        }

        private List<AutoConnectOptionModel> _autoconnectoptions;

        public List<AutoConnectOptionModel> AutoConnectOptions
        {
            get { return _autoconnectoptions; }
            set
            {
                _autoconnectoptions = value;
                NotifyOfPropertyChange(() => AutoConnectOptions);
            }
        }

        private List<LanguageModel> _Languages;

        public List<LanguageModel> Languages
        {
            get { return _Languages; }
            set
            {
                _Languages = value;
                NotifyOfPropertyChange(() => Languages);
            }
        }

        /// <summary>
        /// The getter matches Common.AppLanguage. The setter raises a change notification even when
        /// the change is declined, so the selector shows the current language again.
        /// </summary>
        public LanguageModel SelectedLanguage
        {
            get
            {
                return Languages?.FirstOrDefault(x => x.CultureCode.Equals(Common.AppLanguage));
            }
            set
            {
                SetAppLanguage(value);
                NotifyOfPropertyChange(() => SelectedLanguage);
            }
        }

        private bool _IsLanguageViewSelected;
        private bool _isFromWireGuard;
        private bool _IsProtocolViewSelected;
        private bool _isSplitTunnelingVisible;
        private bool _isRunAtStartUp;
        private bool _isLoading;
        private bool _isLoadingSettings;
        private string _selectedlocation;
        private string _selectedlocationflag;

        private bool _IsAutomaticProtocol = Common.UserSettings.IsAutomaticProtocol;

        /// <summary>
        /// Keeps the automatic or manual protocol mode. Outside loading, any change while
        /// connecting or connected is refused, and the message depends on which of the two states
        /// applies.
        /// </summary>
        public bool IsAutomaticProtocol
        {
            get
            {
                return _IsAutomaticProtocol;
            }

            set
            {
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnecting || AtomModel.IsConnected)
                    {
                        ShowDisconnectVPNMetroWindow(AtomModel.IsConnected ?  Properties.Resources.SettingsDisconnectVPN : Properties.Resources.SettingsDisconnectVPNOnConnecting, Properties.Resources.Warning);
                        return;
                    }
                }

                // Switching to manual outside loading asks for confirmation unless deep-link
                // actions hide popups; Cancel or None keeps automatic mode.
                if (!IsLoadingSettings && !value && !_commonProperties.IsHidePopupsForDeepLinkActions)
				{
					var result = MessageBoxExtended.Show(Properties.Resources.ManualProtocolWarning, Properties.Resources.Caution, MessageBoxButton.YesNo,
						Properties.Resources.GARVARENAlert, true, Properties.Resources.Proceed, Properties.Resources.Cancel, true, false, false, false, false, false, false);
					if (result == MessageBoxResult.Cancel || result == MessageBoxResult.None)
					{
						return;
					}
				}
				else if (!IsLoadingSettings)
				{
					//When vpnstate is connected
					if (value && AtomModel.IsConnected && !_commonProperties.IsHidePopupsForDeepLinkActions)
					{
						var result = MessageBoxExtended.Show(Properties.Resources.ManualProtocolSwitchWarning, Properties.Resources.Warning, MessageBoxButton.YesNo,
												Properties.Resources.GARVARENAlert, true, Properties.Resources.Reconnect, Properties.Resources.Cancel, true, false, false, false, false, false, false);
						if (result == MessageBoxResult.Cancel)
						{
							return;
						}

						if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
						{
							MessageBoxExtended.Show(Properties.Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling,
								Properties.Resources.Connection,
								MessageBoxButton.OK,
								Properties.Resources.GARVARENAlert, false, Properties.Resources.OK,
								"", true, false, false, false, false, false, false);
							return;
						}

						LocationModel locationModel = new LocationModel();

						if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName) && AtomModel.Cities.Any(x => x.Name == AtomModel.LastConnectedCityName))
						{
							AtomModel.connectingFrom = ConnectingFrom.CityTrayHistory;
							AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName).FirstOrDefault().CopyProperties(locationModel);
							locationModel.IsCity = true;
							_countriesConnectViewModel.ConnectLocationFromSidePanel(locationModel, ConnectedTo.CloseConnect, true, true);
						}
						else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName) && AtomModel.Countries.Any(x => x.Name == AtomModel.LastConnectedCountryName))
						{
							AtomModel.connectingFrom = ConnectingFrom.CountryTrayHistory;
							AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName).FirstOrDefault().CopyProperties(locationModel);
							_countriesConnectViewModel.ConnectLocationFromSidePanel(locationModel, ConnectedTo.CloseConnect, true, true);
						}
						else
						{
							QuickConnectViewModel.Connect(true);
						}
					}
				}

				// From here the new mode is applied and saved.
				_IsAutomaticProtocol = value;

				// Switching to automatic while protoselection names a specific protocol sets it to
				// "automatic", flags the locations for reload, and stores an empty ProtocolModel
				// as the saved protocol. An empty protoselection skips this step.
				if (_IsAutomaticProtocol && !string.IsNullOrEmpty(AtomModel.protoselection) && AtomModel.protoselection.ToLower() != "automatic")
				{
					AtomModel.protoselection = "automatic";
					Common.ReloadLocations = true;
					Common.UserSettings.SelectedProtocol = new ProtocolModel();
				}
				else if (!_IsAutomaticProtocol)
				{
					SelectedProtocol = Common.UserSettings.SelectedProtocol;
				}
				// Protocol selection and the fallback option are both derived as the opposite of
				// this flag, so they are raised together.
				NotifyOfPropertyChange(() => IsAutomaticProtocol);
                NotifyOfPropertyChange(() => IsEnableProtocolSelection);
                NotifyOfPropertyChange(() => ShowConnectToFallback);
                Common.UserSettings.IsAutomaticProtocol = _IsAutomaticProtocol;
                Common.SaveSettings(true);
                NotifyOfPropertyChange(() => SelectedProtocol);
            }
        }

        private bool _IsConnectToFallback = Common.UserSettings.IsConnectToFallback;

        /// <summary>
        /// Blocked only while connecting, not while connected. Turning it off outside loading asks
        /// for confirmation; only a Cancel result aborts.
        /// </summary>
        public bool IsConnectToFallback
        {
            get
            {
                return _IsConnectToFallback;
            }

            set
            {
                if (!IsLoadingSettings && AtomModel.IsConnecting)
                {
                    ShowDisconnectVPNMetroWindow(Properties.Resources.SettingsDisconnectVPNOnConnecting, Properties.Resources.Warning);
                    return;
                }

                if (!IsLoadingSettings && !value)
                {
					var result = MessageBoxExtended.Show(Properties.Resources.FallbackWarning, Properties.Resources.Warning, MessageBoxButton.YesNo,
						Properties.Resources.GARVARENAlert, true, Properties.Resources.Proceed, Properties.Resources.Cancel, true, false, false, false, false, false, false);
					if (result == MessageBoxResult.Cancel)
					{
						return;
					}
                }
                _IsConnectToFallback = value;                
                NotifyOfPropertyChange(() => IsConnectToFallback);
                Common.UserSettings.IsConnectToFallback = _IsConnectToFallback;
                Common.SaveSettings(true);
            }
        }

        public bool IsEnableProtocolSelection
        {
            get { return !IsAutomaticProtocol; }
        }

        public bool ShowConnectToFallback
        {
            get { return IsEnableProtocolSelection; }
        }

        public bool IsEnableAutoConnectOption
        {
            get { return IsAutoConnect; }
        }

        /// <summary>
        /// This getter does more than read. It checks that the saved auto-connect location exists
        /// in the current country or city list; if the location is missing or absent from the list,
        /// it replaces it with a copy of the fastest location. It then updates the displayed name
        /// and flag and saves. It returns true only for the specific-location option with
        /// auto-connect on.
        /// </summary>
        public bool IsEnableSpecificLocationSelection
        {
            get
            {
                if (Common.UserSettings.SelectedAutoConnectOption != null && !string.IsNullOrEmpty(Common.UserSettings.SelectedAutoConnectOption.Name))
                {
                    if (Common.UserSettings.AutoConnectSelectedLocation != null && !string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.Name))
                    {
                        // IsCity decides which list is searched; names must match exactly.
                        if (!Common.UserSettings.AutoConnectSelectedLocation.IsCity
                            ? AtomModel.Countries.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name)
                            : AtomModel.Cities.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name))
                        {
                            // A valid saved location shows its slugged display name, while the
                            // fastest-location fallback below shows its city name.
                            SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.DisplayNameWithSlug;
                            SelectedLocationFlag = Common.UserSettings.AutoConnectSelectedLocation.Flag;
                        }
                        else
                        {
                            LocationModel locationModel = new LocationModel();
                            AtomModel.FastestLocation.CopyProperties(locationModel);
                            Common.UserSettings.AutoConnectSelectedLocation = locationModel;
                            if (Common.UserSettings.AutoConnectSelectedLocation != null && !string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.City.Name))
                            {
                                SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.City.Name;
                                SelectedLocationFlag = Common.UserSettings.AutoConnectSelectedLocation.City.Flag;
                            }
                        }
                    }
                    else
                    {
                        LocationModel locationModel = new LocationModel();
                        AtomModel.FastestLocation.CopyProperties(locationModel);
                        Common.UserSettings.AutoConnectSelectedLocation = locationModel;
                        if (Common.UserSettings.AutoConnectSelectedLocation != null && !string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.City.Name))
                        {
                            SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.City.Name;
                            SelectedLocationFlag = Common.UserSettings.AutoConnectSelectedLocation.City.Flag;
                        }
                    }

                    Common.SaveSettings(true);
                    // With no saved option, or an option without a name, the method returns false
                    // without saving.
                    if (Common.UserSettings.SelectedAutoConnectOption.Name == AutoConnectOption.SpecificLocation.GetEnumDescription() && IsAutoConnect)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The getter finds the list entry whose ProtocolSlug equals the saved one, and returns
        /// null when none matches.
        /// </summary>
        public ProtocolModel SelectedProtocol
        {
            get
            {
                return Protocols?.FirstOrDefault(x => x.ProtocolSlug == Common.UserSettings.SelectedProtocol?.ProtocolSlug);
            }
            set
            {
                // Only connecting blocks here, so a change while connected goes on to the
                // reconnect prompt further down.
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnecting)
                    {
                        ShowDisconnectVPNMetroWindow(AtomModel.IsConnected ? Properties.Resources.SettingsDisconnectVPN : Properties.Resources.SettingsDisconnectVPNOnConnecting, Properties.Resources.Warning);
                        return;
                    }
                }
                // Kept so the saved protocol can be restored when the user cancels either warning.
                var previousProtocol = Common.UserSettings.SelectedProtocol;
                // A null value is ignored completely, with no save and no notification.
                if (value != null)
                {
                    if (!SettingViewLoad)
                    {
                        // the reload begun when the page opened ends first, so it can't overwrite the new protocol's lists
                        _locationsReload.Wait();
                        // The new protocol is stored before the reload so the service calls
                        // receive its name.
                        Common.UserSettings.SelectedProtocol = value;
                        // Countries are always reloaded; cities are reloaded only when at least
                        // one recent location is a city.
                        AtomModel.Countries = _atomService.GetAtomCountriesByProtocolSync(Common.UserSettings.SelectedProtocol.Name);

                        if ((AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0) && AtomModel.LocationsRecent.Any(x => x is {IsCity: true }))
                            AtomModel.Cities = _atomService.GetCitiesByProtocolSync(Common.UserSettings.SelectedProtocol.Name);

                        bool isLocationAvailable = false;

                        // Checks whether the saved auto-connect location still exists under the
                        // new protocol's lists.
                        if (Common.UserSettings.AutoConnectSelectedLocation != null && !string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.Name))
                        {
                            if (!Common.UserSettings.AutoConnectSelectedLocation.IsCity)
                                isLocationAvailable = AtomModel.Countries.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);
                            else
                                isLocationAvailable = AtomModel.Cities.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);

                            // If a specific-location auto-connect target is unavailable, the user
                            // is warned, with the protocol slug replacing "$$" in the message.
                            // Cancel restores the previous protocol and stops; Proceed resets
                            // auto-connect to the first option, the fastest location.
                            if (!isLocationAvailable && Common.UserSettings.SelectedAutoConnectOption.Name == AutoConnectOption.SpecificLocation.GetEnumDescription())
                            {
                                if (MessageBoxExtended.Show(Properties.Resources.AutoConnectOnLaunchWarningMessage.Replace("$$", Common.UserSettings.SelectedProtocol.ProtocolSlug),
                                    Properties.Resources.Warning,
                                    MessageBoxButton.YesNo,
                                    Properties.Resources.Warning, false, Properties.Resources.Proceed,
                                    Properties.Resources.Cancel, true, false, false, false, false, false, false) == MessageBoxResult.Cancel)
                                {
                                    Common.UserSettings.SelectedProtocol = previousProtocol;
                                    return;
                                }
                                SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault();
                            }
                        }
                        Common.SetProtocolSupportedBitInRecentLocation();
                    }
                    Common.UserSettings.SelectedProtocol = value;
                    // Flags a location reload and a fastest-server load only in manual mode, when
                    // the previous selection differs from the new name, ignoring case. For
                    // example, "udp" followed by "TCP" reloads; "tcp" followed by "TCP" clears the
                    // reload flag.
                    if (!IsAutomaticProtocol && !string.IsNullOrEmpty(AtomModel.protoselection) && !string.IsNullOrEmpty(Common.UserSettings.SelectedProtocol.Name)
                        && AtomModel.protoselection.ToLower() != Common.UserSettings.SelectedProtocol.Name.ToLower())
                    {
                        Common.ReloadLocations = true;
                        Common.LoadFastestServer = true;
                    }
                    else
                    {
                        Common.ReloadLocations = false;
                    }
                    AtomModel.protoselection = Common.UserSettings.SelectedProtocol.Name;
                    // In automatic mode the selection is recorded as "automatic", and the saved
                    // protocol becomes the one last dialled when that is known; the lookup yields
                    // null if that slug is not in the list.
                    if (IsAutomaticProtocol)
                    {
                        AtomModel.protoselection = "automatic";

                        if (!string.IsNullOrEmpty(AtomModel.DialedProtocolForConnectionDetails))
                            Common.UserSettings.SelectedProtocol = Protocols?.FirstOrDefault(x => x.ProtocolSlug == AtomModel.DialedProtocolForConnectionDetails);
                    }
                    Common.SaveSettings(true);
                    Common.SaveRecentLocation();
                    NotifyOfPropertyChange(() => SelectedProtocol);

					// After saving, if the VPN is connected and a different manual protocol was
					// chosen, the user is asked to reconnect. Cancel restores and saves the
					// previous protocol.
					if (!IsLoadingSettings && value.Name != "Automatic" && value != previousProtocol && AtomModel.IsConnected && !_commonProperties.IsHidePopupsForDeepLinkActions)
					{
						var result = MessageBoxExtended.Show(Properties.Resources.ManualProtocolSwitchWarning, Properties.Resources.Warning, MessageBoxButton.YesNo,
												Properties.Resources.GARVARENAlert, true, Properties.Resources.Reconnect, Properties.Resources.Cancel, true, false, false, false, false, false, false);
						if (result == MessageBoxResult.Cancel)
						{
							Common.UserSettings.SelectedProtocol = previousProtocol;
							Common.SaveSettings(true);
							return;
						}

						// With split tunnelling active, the user is told a new connection cannot
						// be made over the existing one, and no reconnect happens; the new
						// protocol stays saved.
						if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
						{
							MessageBoxExtended.Show(Properties.Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling,
								Properties.Resources.Connection,
								MessageBoxButton.OK,
								Properties.Resources.GARVARENAlert, false, Properties.Resources.OK,
								"", true, false, false, false, false, false, false);
							return;
						}

						// Reconnects to the last city if it is still in the city list, else the
						// last country if it is in the country list, else by quick connect. The
						// Any checks guarantee FirstOrDefault finds an entry.
						LocationModel locationModel = new LocationModel();

						if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName) && AtomModel.Cities.Any(x => x.Name == AtomModel.LastConnectedCityName))
						{
							AtomModel.connectingFrom = ConnectingFrom.CityTrayHistory;
							AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName).FirstOrDefault().CopyProperties(locationModel);
							locationModel.IsCity = true;
							_countriesConnectViewModel.ConnectLocationFromSidePanel(locationModel, ConnectedTo.CloseConnect, true, true);
						}
						else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName) && AtomModel.Countries.Any(x => x.Name == AtomModel.LastConnectedCountryName))
						{
							AtomModel.connectingFrom = ConnectingFrom.CountryTrayHistory;
							AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName).FirstOrDefault().CopyProperties(locationModel);
							_countriesConnectViewModel.ConnectLocationFromSidePanel(locationModel, ConnectedTo.CloseConnect, true, true);
						}
						else
						{
							QuickConnectViewModel.Connect(true);
						}
					}
                }
            }
        }

        /// <summary>
        /// Reads and writes the saved option directly. Raising IsEnableSpecificLocationSelection
        /// first makes the view re-check the specific-location picker before the option itself is
        /// refreshed.
        /// </summary>
        public AutoConnectOptionModel SelectedAutoConnectOption
        {
            get
            {
                return Common.UserSettings.SelectedAutoConnectOption;
            }
            set
            {
                Common.UserSettings.SelectedAutoConnectOption = value;
                NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
                NotifyOfPropertyChange(() => SelectedAutoConnectOption);
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Shows the location picker as a borderless, transparent modal window centred on its
        /// owner. ShowDialog blocks until the picker closes, so the overlay is hidden only
        /// afterwards.
        /// </summary>
        public async void ChangeLocation()
        {
            var windowManager = new WindowManager();
            var locationSelection = IoC.Get<SpecificLocationViewModel>();
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ResizeMode = ResizeMode.NoResize;
            settings.ShowInTaskbar = false;
            settings.WindowStyle = WindowStyle.None;
            settings.setCanceledOnTouchOutside = true;
            settings.Background = System.Windows.Media.Brushes.Transparent;
            settings.AllowsTransparency = true;
            await _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = true });
            windowManager.ShowDialog(locationSelection,null, settings);
            await _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = false });
        }

        /// <summary>
        /// The text-label entry point runs the same app picker as ModifyApp.
        /// </summary>
        public async void ModifyAppWithTextLabel()
        {
            ModifyApp();
        }

        /// <summary>
        /// Opens the split-tunnel app picker modally, with the overlay shown for as long as it is
        /// open.
        /// </summary>
        public async void ModifyApp()
        {
            var windowManager = new WindowManager();
            var modifyApp = IoC.Get<SplitAppsListViewModel>();
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ResizeMode = ResizeMode.NoResize;
            settings.ShowInTaskbar = false;
            settings.WindowStyle = WindowStyle.None;
            settings.Background = System.Windows.Media.Brushes.Transparent;
            settings.AllowsTransparency = true;
            settings.setCanceledOnTouchOutside = true;
            await _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = true });
            windowManager.ShowDialog(modifyApp, null, settings);
            await _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = false });
        }

        /// <summary>
        /// Refused while connected or connecting. IsLoading disables the controls during the update
        /// check, and a "no update" result is reported in a dialog.
        /// </summary>
        public async void CheckForUpdates()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(Properties.Resources.CheckForUpdateDisconnectVPN,
                    Properties.Resources.Warning,
                    MessageBoxButton.OK,
                    Properties.Resources.GARVARENAlert, false, Properties.Resources.OK,
                    "", true, false, false, false, false, false, false);
                return;
            }
            IsLoading = true;
            await _updateViewModel.AutoUpdate(true);
            IsLoading = false;

            if (AtomModel.UpdateType == UpdateType.NoUpdate)
            {
                MessageBoxExtended.Show(Properties.Resources.InstallNotAvailableMessage,
                    Properties.Resources.InstallNotAvailableHeading,
                    MessageBoxButton.OK,
                    Properties.Resources.GARVARENAlert, true, Properties.Resources.OK,
                    "", true, false, false, false, false, false, false);
            }
        }
        public bool EnableControls
        {
            get
            {
                return !IsLoading;
            }
        }

        private int _customSelectedItemIndex;

        /// <summary>
        /// Raises the split and protocol selection flags, which depend on this index.
        /// </summary>
        public int CustomSelectedItemIndex
        {
            get { return _customSelectedItemIndex; }
            set
            {
                _customSelectedItemIndex = value;
                NotifyOfPropertyChange(() => CustomSelectedItemIndex);
                NotifyOfPropertyChange(() => IsSplitSelected);
                NotifyOfPropertyChange(() => IsProtocolSelected);
            }
        }

        /// <summary>
        /// Casts between the tab enum and the stored index, so each SettingsTab value maps to its
        /// integer value.
        /// </summary>
        public SettingsTab SelectedSettingsTab
		{
            get { return (SettingsTab)CustomSelectedItemIndex; }
			set { CustomSelectedItemIndex = (int)value; }
		}

		public string Version
        {
            get { return Common.ProductFileVersion; }
        }

        /// <summary>
        /// Shows the chosen location; any exception is swallowed. The re-raised property may then
        /// re-derive the displayed location from the saved auto-connect setting.
        /// </summary>
        public void Handle(OnSelectSpecificLocation message)
        {
            try
            {
                SelectedLocation = message.SelectedLocation;
                SelectedLocationFlag = message.SelectedLocationFlag;
                NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// True only when split tunnelling is allowed and at least one app is listed; a null list
        /// gives false.
        /// </summary>
        public bool ShowApps
        {
            get
            {
                return AllowedSettings.SplitTunneling && (Applications?.Any() ?? false); ;
            }
        }

        private IBrowserLauncher _BrowserLauncher;

        /// <summary>
        /// Resolved from the container on first use and cached afterwards.
        /// </summary>
        public IBrowserLauncher BrowserLauncher
        {
            get
            {
                _BrowserLauncher = _BrowserLauncher ?? IoC.Get<IBrowserLauncher>();
                return _BrowserLauncher;
            }
        }

        /// <summary>
        /// Assigning through Applications saves the list and updates AtomModel; any exception, such
        /// as a null list, is swallowed.
        /// </summary>
        public void Handle(OnSelectSpecificApplication message)
        {
            try
            {
                Applications = message.Applications;
                this.NotifyOfPropertyChange(() => ShowApps);
            }
            catch (Exception)
            {

            }
        }

        public void Handle(OnChangeShowMinimizeToTrayNotificationSetting message)
        {
            // Goes through the setter, so a change made elsewhere is also saved here.
            IsShowMinimizeToTrayNotification = message.Value;
        }

        /// <summary>
        /// Marks the wheel event handled, so later handlers on its route do not act on it.
        /// </summary>
        public void CmbBoxSelectProtocol_MouseWheel(MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        // Temporarily we are supporting only English language, hence hard coded
        private List<LanguageModel> GetAppLanguages() => new()
        {
            new LanguageModel { Name = Resources.LanguageEnglish, CultureCode = "en-US", Image = "/GARVAREN.Common;component/assets/flags/ic_rounded_us.png" },
        };

        /// <summary>
        /// IsSelected is set by the persisted language in Default, while SelectedLanguage compares
        /// against Common.AppLanguage.
        /// </summary>
        private void BindAppLanguages()
        {
            var languages = GetAppLanguages();
            languages.ForEach(x => x.IsSelected = x.CultureCode == Default.AppLanguage);
            Languages = languages;
        }

        /// <summary>
        /// Acts only for a non-null language that differs from the stored one, and only after a
        /// Yes. It then saves the culture, updates the running value and requests a restart.
        /// </summary>
        private void SetAppLanguage(LanguageModel value)
        {
            if (value != null && Default.AppLanguage != value.CultureCode &&
                MessageBoxExtended.Show(Resources.ChangeLanguageDialog, Resources.ChangeLanguage, MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.Yes, "", true, false, false, false, false, false, false) ==
                MessageBoxResult.Yes)
            {
                Default.AppLanguage = value.CultureCode;
                Default.Save();
                Common.AppLanguage = value.CultureCode;

                RestartApplication();
            }
        }

        /// <summary>
        /// Asks the application to exit and relaunch without disconnecting the VPN.
        /// </summary>
        private async void RestartApplication()
        {
            await _events.PublishOnUIThreadAsync(new OnAppExitRequest { ShouldRelaunch = true, ShouldDisconnect = false });
        }

        /// <summary>
        /// Checks, on a tab click, whether split tunnelling is enabled with an existing but empty
        /// app list. A Cancel result opens the app picker and leaves split on. Any other result
        /// turns split off and re-checks the clicked radio button.
        /// </summary>
        public void OnRadioButtonClick(object sender)
        {
			RadioButton clickedItem = sender as RadioButton;
            string selectedContent = (string)clickedItem?.Content;
            if (IsSplitEnable && !(Applications?.Any() ?? true))
            {
                if (MessageBoxExtended.Show("You’ve enabled Split Tunneling, but haven’t added any application(s) to route through the VPN tunnel. To enhance your experience, would you like to add applications now?",
                                    Resources.Caution, MessageBoxButton.OKCancel,
                                    "", false, "Disable", "Add application(s)", true, false, false, false, false, false, false) == MessageBoxResult.Cancel)
                { 
                    ModifyApp();
                    return;
                }
                IsSplitEnable = false;
                clickedItem.IsChecked = true;
            }
        }
        #endregion
    }
}
