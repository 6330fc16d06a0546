/*
 * Holds the connection screen's status as mostly static state, so any view can bind to it without
 * owning an instance. Static setters store a value, sometimes persist it to settings, and raise
 * StaticPropertyChanged for that property and for each derived property whose getter reads it.
 * Derived flags such as IsConnected, IsConnecting, ShowConnection, VpnState and the session-rating
 * switches are computed on read from the stored fields, CurrentStatus and ConnectedTo, so a view
 * stays current only if each setter names all of its dependents. SetCountryCityFlag maps an
 * incoming StatusModel onto the location properties, looking up flags and countries in AtomModel's
 * lists, and ClearStatus resets that state to disconnected defaults. A smaller set of instance
 * properties, raised through the Caliburn Screen's NotifyOfPropertyChange, drives port forwarding,
 * speed display and dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using GARVAREN.App.Helper;
using GARVAREN.App.Interface;
using GARVAREN.App.Properties;
using GARVAREN.App.UserControls;
using GARVAREN.Core.Interfaces;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.Models
{
    /// <summary>
    /// Derives from Caliburn.Micro's Screen for the instance members; the static members are shared
    /// by every instance and reach views through the static change event further down.
    /// </summary>
    public class ConnectionStatus : Screen
    {

        #region common

        // 3 time attempts
        protected const int _MAX_PF_ATTEMPTS_COUNT = 3;

        #endregion common

        #region Prefield

        /// <summary>
        /// Filled lazily by the Logger getter from the IoC container.
        /// </summary>
        private static ILogger _Logger;
        /// <summary>
        /// ClearStatus stops this timer when it is set; it checks for null first, so the timer may
        /// be left unset.
        /// </summary>
        public static Timer Graph_Timer { get; set; }


        /// <summary>
        /// Starts at the disconnected resource text, so DisplayStatus and the CurrentStatus
        /// comparisons see a known value before any status arrives.
        /// </summary>
        private static string _currentStatus = Resources.ConnectionStatusDisconnected;

        /// <summary>
        /// Raw connection flag; readers go through IsConnected, which also requires ShowConnection
        /// to be true.
        /// </summary>
        private static bool _isConnected = false;

        private static bool _enableFastestServer = true;

        private static bool _showFetchingMessage = false;

        /// <summary>
        /// Raw connecting flag; readers go through IsConnecting, which is masked by ShowConnection
        /// the same way.
        /// </summary>
        private static bool _isConnecting = false;

        private static bool _showReferalText;

        /// <summary>
        /// Point per continent name, read by CurrentContinentCoordinate; keys match exactly and
        /// case-sensitively under the default string comparer, and two of the keys share one point.
        /// </summary>
        private static Dictionary<string, Point> ContinentCoordinates = new Dictionary<string, Point>()
        {
            { "South America", new Point( 265, 130   ) },  //southamerica
            { "North America", new Point( 235, 45  ) },  //northamerica 
            { "Africa", new Point( 350, 110  ) }, //africa
            { "Europe", new Point( 338, 60   ) }, //europe   
            { "Asia", new Point( 400, 62  ) },
            { "Autrailia", new Point( 450, 145  ) }, //autrailia
            { "Oceania", new Point( 450, 145  ) }
        };

        private static bool _isSessionRate = false;

        /// <summary>
        /// Seeded once from Common.UserSettings when the type is first used; DoAchieved,
        /// IsFeedbackGiven and IsFriendReffered write back to those settings and save them.
        /// </summary>
        private static int _doAchieved = Common.UserSettings.IsDoAchieved;

        private static bool _isFeedbackGiven = Common.UserSettings.IsFeedbackGiven;

        private static bool _isFriendReffered = Common.UserSettings.IsFriendReffered;

        private static bool _flyoutIsOpen = false;

        /// <summary>
        /// Starts open, unlike FlyoutIsOpen, which starts closed.
        /// </summary>
        private static bool _feedbackflyoutIsOpen = true;

        #endregion Prefield

        #region Prefield for Location Status Properties

        /// <summary>
        /// Stored value only; the IsDisplayStatusMessage getter overrides it with false while the
        /// status is connecting.
        /// </summary>
        private static bool _isDisplayStatusMessage = false;

        private static string _country;

        private static bool _IsNotCity;

        private static bool _IsFavorite;

        private static bool _IsDedicated;

        private static string _city;

        private static bool _isFastestServerAvailable = false;

        private static string _CityCountryName;

        private static bool _hasCities;

        private static string _displaycity;

        private static string _heading;

        private static string _ip;

        private static double _bytesReceived;

        private static double _bytesSent;

        private static string _MeasureUnitRcv;

        private static string _MeasureUnitSent;

        private static bool _atomstatus;

        private static string _flag;

        private static string _continent;

        private static Point _connectingContinentCoordinate;

        private static Point _currentContinentCoordinate;

        private static string _currentLocation;

        private static int _flagBorder;

        private static string _duration;

        private static string _noInternetMessage;

        /// <summary>
        /// Holds the enum's default value until set; ShowConnection reads it, and through it
        /// IsConnected and IsConnecting.
        /// </summary>
        private static ConnectedTo _connectedTo;

        /// <summary>
        /// Source for RecentlyConnectedName and its visibility switches, and for the fallback
        /// country lookup in SetCountryCityFlag.
        /// </summary>
        private static LocationModel _recentlyConnected;
        private static bool _isPaused = false;

        #endregion Prefield for Location Status Properties

        private static string _statusMessage;

        private static bool _isDisplayStatusLoader = false;



        #region Properties

        /// <summary>
        /// Setting this drives most of the visibility state. Connecting hides the status message
        /// and loader and clears the fetching text. Disconnecting shows the message, loader and
        /// fetching text. Connected disables the fastest server option and refreshes the recently
        /// connected entry. Any other text re-enables the fastest server option and hides the
        /// fetching text. The comparisons are against localized resource strings, so a value
        /// matching none of them takes the last branch.
        /// </summary>
        public static string CurrentStatus
        {
            get => _currentStatus;
            set
            {
                _currentStatus = value;
                // Example: assigning Resources.ConnectionStatusDisconnecting leaves
                // IsDisplayStatusMessage, IsDisplayStatusLoader, ShowFetchingMessage and
                // EnableFastestServer all true before the notifications below run.
                if (value == Resources.ConnectionStatusConnecting)
                {
                    IsDisplayStatusMessage = false;
                    IsDisplayStatusLoader = false;
                    EnableFastestServer = true;
                    ShowFetchingMessage = false;
                    NotifyStaticPropertyChanged("ShowFetchingMessage");
                    NotifyStaticPropertyChanged("EnableFastestServer");
                }
                else if (value == Resources.ConnectionStatusDisconnecting)
                {
                    IsDisplayStatusMessage = true;
                    IsDisplayStatusLoader = true;
                    ShowFetchingMessage = true;

                    NotifyStaticPropertyChanged("ShowFetchingMessage");
                    EnableFastestServer = true;
                    NotifyStaticPropertyChanged("EnableFastestServer");
                }
                else if (value == Resources.ConnectionStatusConnected)
                {
                    // RecentlyConnectedName is raised here because its getter may cache a new name
                    // into ConnectedCountry on the next read.
                    NotifyStaticPropertyChanged("RecentlyConnectedName");
                    NotifyStaticPropertyChanged("ShowRecentlyConnected");
                    EnableFastestServer = false;
                    NotifyStaticPropertyChanged("EnableFastestServer");
                }
                else
                {
                    EnableFastestServer = true;
                    NotifyStaticPropertyChanged("EnableFastestServer");

                    ShowFetchingMessage = false;
                    NotifyStaticPropertyChanged("ShowFetchingMessage");
                }

                // These dependents are raised on every assignment, whichever branch ran, because
                // each of them reads CurrentStatus or a field the branch may have changed.
                NotifyStaticPropertyChanged("IsDisplayStatusMessage");
                NotifyStaticPropertyChanged("IsDisplayStatusLoader");
                NotifyStaticPropertyChanged("CurrentStatus");
                NotifyStaticPropertyChanged("DisplayStatus");

                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("ShowConnection");

                NotifyStaticPropertyChanged("IsConnecting");
                NotifyStaticPropertyChanged("IsConnected");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsFastestServerAvailable");
                NotifyStaticPropertyChanged("HideFavoriteButton");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");
            }
        }

        /// <summary>
        /// Resolved from Caliburn's IoC container on first read and cached in the static field for
        /// all later calls.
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

        #region CurrentStatus Propeties

        /// <summary>
        /// Compares against the literal words Connecting and Disconnecting and appends an ellipsis
        /// only for those. For example, Connecting becomes Connecting..., while Connected is
        /// returned unchanged.
        /// </summary>
        public static string DisplayStatus
        {
            get
            {
                if (CurrentStatus == "Connecting" || CurrentStatus == "Disconnecting")
                {
                    return CurrentStatus + "...";
                }
                else
                {
                    return CurrentStatus;
                }
            }
        }

        public static int ConnectedSeconds { get; set; }

        public static int ConnectedMinutes { get; set; }

        public static int ConnectedHours { get; set; }

        public static int ConnectedDays { get; set; }

        /// <summary>
        /// Reads true only when the stored flag is set and ConnectedTo is one of the values
        /// accepted by ShowConnection. A connection of any other kind therefore reports false here
        /// and in everything derived from it.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return _isConnected && ShowConnection;
            }
            set
            {
                _isConnected = value;
                // Mirrored into the application settings, which are saved a few lines below.
                Settings.Default.IsConnected = value;

                // Leaving the connected state always clears the paused flag.
                if (!_isConnected)
                {
                    IsPaused = false;
                }

                // The speed test ring shows only while connected with network analysis enabled;
                // any other assignment hides it.
                if (value && AtomModel.IsEnableNetworkAnalysis)
                {
                    ShowSpeedTestProgressRingDuringConnection = true;
                }
                else
                {
                    ShowSpeedTestProgressRingDuringConnection = false;
                }

                // Any exception from saving is swallowed, so the notifications below still run
                // when the save fails.
                try
                {
                    Settings.Default.Save();
                }
                catch (Exception)
                {
                }

                // Raises every property whose getter reads IsConnected, including the session
                // rating, status, server heading and paused flags.
                NotifyStaticPropertyChanged("IsConnected");
                NotifyStaticPropertyChanged("ShowSessionRating");
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
                NotifyStaticPropertyChanged("ShowSessionRatingBox");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");

                NotifyStaticPropertyChanged("IsShowChangeServer");
                NotifyStaticPropertyChanged("VpnState");
                NotifyStaticPropertyChanged("HeadingServer");

                NotifyStaticPropertyChanged("IsPaused");
            }
        }

        /// <summary>
        /// Member names are returned as text by VpnState, so renaming a member changes the string
        /// that bound views receive.
        /// </summary>
        private enum ConnectionState
        {
            Disconnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Connected wins when both flags read true; otherwise Connecting, else Disconnected.
        /// Example: IsConnected false and IsConnecting true gives the text Connecting.
        /// </summary>
        public static string VpnState
        {
            get
            {
                ConnectionState state;
                if (IsConnected)
                {
                    state = ConnectionState.Connected;
                }
                else if (IsConnecting)
                {
                    state = ConnectionState.Connecting;
                }
                else
                {
                    state = ConnectionState.Disconnected;
                }
                return state.ToString();
            }
        }

        /// <summary>
        /// Disabled exactly while IsConnecting is true, and IsConnecting already includes the
        /// ShowConnection check.
        /// </summary>
        public static bool IsConnectButtonEnabled
        {
            get
            {
                return !IsConnecting;
            }
        }

        public static bool EnableFastestServer
        {
            get =>
                _enableFastestServer;
            set
            {
                _enableFastestServer = value;
                NotifyStaticPropertyChanged("EnableFastestServer");
            }
        }

        public static bool ShowFetchingMessage
        {
            get =>
                _showFetchingMessage;
            set
            {
                _showFetchingMessage = value;
                NotifyStaticPropertyChanged("ShowFetchingMessage");
            }
        }

        /// <summary>
        /// Masked by ShowConnection like IsConnected. Setting it raises the same family of
        /// dependents, plus VpnState, the connect button state and the server heading.
        /// </summary>
        public static bool IsConnecting
        {
            get
            {
                return _isConnecting && ShowConnection;
            }
            set
            {
                _isConnecting = value;
                NotifyStaticPropertyChanged("IsConnecting");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");

                NotifyStaticPropertyChanged("VpnState");
                NotifyStaticPropertyChanged("IsConnectButtonEnabled");
                NotifyStaticPropertyChanged("HeadingServer");
            }
        }

        /// <summary>
        /// True when neither computed flag is set. This includes a live connection whose
        /// ConnectedTo value makes ShowConnection false.
        /// </summary>
        public static bool IsDisconnected
        {
            get
            {
                return (!IsConnected && !IsConnecting);
            }
        }

        public static bool ShowStatus
        {
            get
            {
                return IsConnecting || IsConnected;
            }
        }

        /// <summary>
        /// Works out to the negation of IsConnecting. When IsConnecting is false, either
        /// IsConnected or IsDisconnected holds, so the result is true. When IsConnecting is true,
        /// the inner check fails.
        /// </summary>
        public static bool ShowReferalText
        {
            get
            {
                if (IsDisconnected || IsConnected)
                {
                    if (!IsConnecting)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Shows the selected server heading only while connecting; both connected and disconnected
        /// show the fastest server heading.
        /// </summary>
        public static string HeadingServer
        {
            get
            {
                return !IsConnecting ? Resources.HeadingFastestServer : Resources.HeadingSelectedServer;
            }
        }

        /// <summary>
        /// True only when connected, not connecting from a dedicated location, and the protocol is
        /// not wireguard in any letter case. A null protocol compares as not wireguard, so it
        /// allows the button.
        /// </summary>
        public static bool IsShowChangeServer
        {
            get
            {
                return (IsConnected && AtomModel.connectingFrom != ConnectingFrom.Dedicated && AtomModel.SelectedProtocol?.ToLower() != "wireguard");
            }
        }

        #endregion CurrentStatus Propeties
        #endregion Properties

        #region Properties for Location Status Properties

        /// <summary>
        /// Also raises CityCountryName, HasCities and P2P, since P2P is computed from Country.
        /// </summary>
        public static string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
                NotifyStaticPropertyChanged("CityCountryName");
                NotifyStaticPropertyChanged("HasCities");
                NotifyStaticPropertyChanged("Country");
                NotifyStaticPropertyChanged("P2P");
            }
        }

        public static bool IsNotCity
        {
            get => _IsNotCity;
            set
            {
                _IsNotCity = value;
                NotifyStaticPropertyChanged("IsNotCity");
            }
        }

        public static bool IsFavorite
        {
            get => _IsFavorite;
            set
            {
                _IsFavorite = value;
                NotifyStaticPropertyChanged("IsFavorite");
            }
        }

        /// <summary>
        /// Raises IPType and IsIPTypeClickable, which are both computed from this flag.
        /// </summary>
        public static bool IsDedicated
        {
            get => _IsDedicated;
            set
            {
                _IsDedicated = value;
                NotifyStaticPropertyChanged("IsDedicated");
                NotifyStaticPropertyChanged("IPType");
                NotifyStaticPropertyChanged("IsIPTypeClickable");
            }
        }

        public static string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                NotifyStaticPropertyChanged("City");
            }
        }

        public static string CityCountryName
        {
            get => _CityCountryName;
            set
            {
                _CityCountryName = value;
                NotifyStaticPropertyChanged("HasCities");
                NotifyStaticPropertyChanged("Country");
                NotifyStaticPropertyChanged("CityCountryName");
                NotifyStaticPropertyChanged("P2P");
            }
        }

        public static bool HasCities
        {
            get => _hasCities;
            set
            {
                _hasCities = value;
                NotifyStaticPropertyChanged("HasCities");
                NotifyStaticPropertyChanged("Country");
                NotifyStaticPropertyChanged("P2P");
            }
        }

        public static string DisplayCity
        {
            get
            {
                return _displaycity;
            }
            set
            {
                _displaycity = value;
                NotifyStaticPropertyChanged("DisplayCity");
            }
        }

        public static string Heading
        {
            get
            {
                return _heading;
            }
            set
            {
                _heading = value;
                NotifyStaticPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// The getter always adds a leading separator. A null or empty stored value gives " -
        /// Fetching...", and an address gives " - " followed by that address. ClearStatus and
        /// SetCountryCityFlag both rely on the empty case to show the fetching text.
        /// </summary>
        public static string Ip
        {
            get
            {
                if (string.IsNullOrEmpty(_ip))
                {
                    return " - Fetching...";
                }
                else
                {
                    return " - " + _ip;
                }
            }
            set
            {
                _ip = value;
                NotifyStaticPropertyChanged("Ip");
            }
        }

        public static double BytesReceived
        {
            get
            {
                return _bytesReceived;
            }
            set
            {
                _bytesReceived = value;
                NotifyStaticPropertyChanged("BytesReceived");
            }
        }

        public static double BytesSent
        {
            get
            {
                return _bytesSent;
            }
            set
            {
                _bytesSent = value;
                NotifyStaticPropertyChanged("BytesSent");
            }
        }

        public static string MeasureUnitRcv
        {
            get => _MeasureUnitRcv;
            set
            {
                _MeasureUnitRcv = value;
                NotifyStaticPropertyChanged("MeasureUnitRcv");
            }
        }
        public static string MeasureUnitSent
        {
            get => _MeasureUnitSent;
            set
            {
                _MeasureUnitSent = value;
                NotifyStaticPropertyChanged("MeasureUnitSent");
            }
        }

        /// <summary>
        /// Drives CancelButtonToolTip; SetCountryCityFlag copies AtomModel.ShowCancelButton into
        /// it.
        /// </summary>
        public static bool Atomstatus
        {
            get => _atomstatus;
            set
            {
                _atomstatus = value;
                NotifyStaticPropertyChanged("Atomstatus");
                NotifyStaticPropertyChanged("CancelButtonToolTip");
            }
        }

        /// <summary>
        /// Picks the cancel text when Atomstatus is true and the cannot-cancel text otherwise.
        /// </summary>
        public static string CancelButtonToolTip
        {
            get
            {
                return Atomstatus ? Resources.CancelConnection : Resources.CannotCancelConnection;
            }
        }

        public static string Flag
        {
            get => _flag;
            set
            {
                _flag = value;
                NotifyStaticPropertyChanged("Flag");
            }
        }

        public static string Continent
        {
            get => _continent;
            set
            {
                _continent = value;
                NotifyStaticPropertyChanged("Continent");
            }
        }

        public static Point ConnectingContinentCoordinate
        {
            get => _connectingContinentCoordinate;
            set
            {
                _connectingContinentCoordinate = value;
                NotifyStaticPropertyChanged("ConnectingContinentCoordinate");
            }
        }

        /// <summary>
        /// Looks up CurrentLocation in ContinentCoordinates; the dictionary indexer throws
        /// KeyNotFoundException for a name it does not contain.
        /// </summary>
        public static Point CurrentContinentCoordinate
        {
            get
            {
                return ContinentCoordinates[CurrentLocation];
            }
        }

        public static string CurrentLocation
        {
            get
            {
                return "Asia";
            }
            set
            {
                _currentLocation = value;
                NotifyStaticPropertyChanged("CurrentLocation");
            }
        }

        public static int FlagBorder
        {
            get => _flagBorder;
            set
            {
                _flagBorder = value;
                NotifyStaticPropertyChanged("FlagBorder");
            }
        }

        public static string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyStaticPropertyChanged("Duration");
            }
        }

        public static string NoInternetMessage
        {
            get => _noInternetMessage;
            set
            {
                _noInternetMessage = value;
                NotifyStaticPropertyChanged("NoInternetMessage");
            }
        }

        /// <summary>
        /// Changing the connection kind changes ShowConnection, which masks IsConnected and
        /// IsConnecting, so every flag built from those is raised here.
        /// </summary>
        public static ConnectedTo ConnectedTo
        {
            get => _connectedTo;
            set
            {
                _connectedTo = value;
                NotifyStaticPropertyChanged("ConnectedTo");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("IsConnected");
                NotifyStaticPropertyChanged("IsConnecting");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");
            }
        }

        /// <summary>
        /// Five ConnectedTo values count as showing the connection. Any other value hides it and
        /// makes IsConnected and IsConnecting read false even when their fields are true.
        /// </summary>
        public static bool ShowConnection
        {
            get
            {
                return ConnectedTo == ConnectedTo.None || ConnectedTo == ConnectedTo.Disconnected || ConnectedTo == ConnectedTo.Connect || ConnectedTo == ConnectedTo.Country || ConnectedTo == ConnectedTo.QuickConnect;
            }
        }

        public static bool HideConnection
        {
            get
            {
                return !ShowConnection;
            }
        }

        #endregion Properties for Location Status Properties

        #region
        /// <summary>
        /// Raises the name, both visibility switches and the protocol support flag, all of which
        /// are computed from this value.
        /// </summary>
        public static LocationModel RecentlyConnected
        {
            get => _recentlyConnected;
            set
            {
                _recentlyConnected = value;
                NotifyStaticPropertyChanged("RecentlyConnected");
                NotifyStaticPropertyChanged("RecentlyConnectedName");
                NotifyStaticPropertyChanged("ShowRecentlyConnected");
                NotifyStaticPropertyChanged("ShowFastConnection");
                NotifyStaticPropertyChanged("RecentlyConnectedSupportedStatus");
            }
        }
        /// <summary>
        /// Compared with the recent location's name in RecentlyConnectedName; a match stops that
        /// name from being cached.
        /// </summary>
        public static string LastConnected { get; set; }

        public static string ConnectedCountry { get; set; }

        /// <summary>
        /// The IsConnected setter resets this to false whenever it is given false.
        /// </summary>
        public static bool IsPaused
        {
            get => _isPaused;
            set
            {
                _isPaused = value;
                NotifyStaticPropertyChanged("IsPaused");
            }
        }

        /// <summary>
        /// The getter has a side effect. When ConnectedCountry is empty, a recent location exists
        /// and its name differs from LastConnected, that name is stored into ConnectedCountry and
        /// returned on later reads. Example: ConnectedCountry empty, RecentlyConnected.Name Japan
        /// and LastConnected Peru gives Japan. With LastConnected Japan, ConnectedCountry is
        /// returned unchanged.
        /// </summary>
        public static string RecentlyConnectedName
        {
            get
            {
                if (string.IsNullOrEmpty(ConnectedCountry) && RecentlyConnected != null)
                {
                    if (RecentlyConnected?.Name != LastConnected)
                    {
                        ConnectedCountry = RecentlyConnected?.Name;
                    }
                }

                return ConnectedCountry;

            }
        }

        /// <summary>
        /// Null when there is no recent location.
        /// </summary>
        public static bool? RecentlyConnectedSupportedStatus => RecentlyConnected?.ProtocolSupported;


        /// <summary>
        /// Visible when the name has any non-whitespace character; otherwise Hidden, which keeps
        /// the element's layout space. ShowFastConnection is its exact opposite.
        /// </summary>
        public static Visibility ShowRecentlyConnected
        {
            get
            {
                if (!String.IsNullOrEmpty(RecentlyConnectedName) && !String.IsNullOrWhiteSpace(RecentlyConnectedName))
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public static Visibility ShowFastConnection
        {
            get
            {
                if (!String.IsNullOrEmpty(RecentlyConnectedName) && !String.IsNullOrWhiteSpace(RecentlyConnectedName))
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }



        /// <summary>
        /// WPF binds static properties through a static event with this name and signature. Raising
        /// it with a null sender and a property name refreshes the bindings to that static
        /// property.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            // Does nothing when no view has subscribed.
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        /// <summary>
        /// Setting this switches the rating prompt off and lets the submitted view appear, so both
        /// dependents are raised.
        /// </summary>
        public static bool IsSessionRate
        {
            get =>
                _isSessionRate;
            set
            {
                _isSessionRate = value;
                NotifyStaticPropertyChanged("IsSessionRate");
                NotifyStaticPropertyChanged("ShowSessionRating");
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
            }
        }

        /// <summary>
        /// The prompt shows only while connected and before a rating is given; ShowSessionRatingBox
        /// uses the same rule.
        /// </summary>
        public static bool ShowSessionRating
        {
            get
            {
                return (!IsSessionRate && IsConnected);
            }
        }

        private static bool _showSessionRatingSubmittedTimerStarted = false;

        /// <summary>
        /// Raises ShowSessionRatingSubmitted, and when set to false also raises
        /// ShowSessionRatingBox.
        /// </summary>
        public static bool ShowSessionRatingSubmittedTimerStarted
        {
            get => _showSessionRatingSubmittedTimerStarted;
            set
            {
                _showSessionRatingSubmittedTimerStarted = value;
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
                if (value == false)
                {
                    NotifyStaticPropertyChanged("ShowSessionRatingBox");
                }
            }
        }

        /// <summary>
        /// After a rating, the submitted message shows only while connected and while this flag is
        /// true, so clearing the flag hides it.
        /// </summary>
        public static bool ShowSessionRatingSubmitted
        {
            get
            {
                return IsSessionRate && IsConnected && ShowSessionRatingSubmittedTimerStarted;
            }
        }

        public static bool ShowSessionRatingBox
        {
            get
            {
                return (!IsSessionRate && IsConnected);
            }
        }

        private static string _selectedProtocol;


        /// <summary>
        /// Raises the caption, IsTCPUDP and FlyoutHeight, which are all computed from the protocol
        /// text.
        /// </summary>
        public static string SelectedProtocol
        {
            get => _selectedProtocol;
            set
            {
                _selectedProtocol = value;
                NotifyStaticPropertyChanged("SelectedProtocol");
                NotifyStaticPropertyChanged("SelectedProtocolCaption");
                NotifyStaticPropertyChanged("IsTCPUDP");
                NotifyStaticPropertyChanged("FlyoutHeight");
            }
        }

        /// <summary>
        /// Case-insensitive match; a null protocol gives false.
        /// </summary>
        public static bool IsTCPUDP
        {
            get
            {
                return (SelectedProtocol?.ToLower() == "tcp" || SelectedProtocol?.ToLower() == "udp");
            }
        }

        /// <summary>
        /// Example: UDP gives 350, while wireguard or a null protocol gives 300.
        /// </summary>
        public static int FlyoutHeight
        {
            get
            {
                if (!IsTCPUDP)
                    return 300;
                else
                    return 350;
            }
        }

        private static string _obfuscation;

        public static string Obfuscation
        {
            get => _obfuscation;
            set
            {
                _obfuscation = value;
                NotifyStaticPropertyChanged("Obfuscation");
            }
        }

        private static string _p2p;

        /// <summary>
        /// Looks up Country in AtomModel.Countries by case-insensitive name. Returns Enabled only
        /// when a match exists and its IsP2P is true, so an empty Country or an unknown name gives
        /// Disabled.
        /// </summary>
        public static string P2P
        {
            get
            {
                bool isAvailable = false;
                if (!string.IsNullOrEmpty(Country))
                {
                    if (AtomModel.Countries.Any(x => x.Name.ToLower() == Country.ToLower() ))
                    {
                        isAvailable = AtomModel.Countries?.FirstOrDefault(x => x.Name.ToLower() == Country.ToLower())?.IsP2P ?? false;
                    }
                }

                return isAvailable ? "Enabled" : "Disabled";
            }
        }



        /// <summary>
        /// Gives empty text for a null or empty protocol, so no label shows beside an empty value.
        /// </summary>
        public static string SelectedProtocolCaption
        {
            get
            {
                if (SelectedProtocol == string.Empty || SelectedProtocol == "" || SelectedProtocol == null)
                    return "";
                return "Connected Protocol :  ";
            }

        }

        /// <summary>
        /// Dedicated resource text when IsDedicated is set, shared text otherwise;
        /// IsIPTypeClickable is true only in the shared case.
        /// </summary>
        public static string IPType
        {
            get
            {
                return !IsDedicated
                    ? Resources.IPTypeShared
                    : Resources.IPTypeDedicated;
            }
        }

        public static bool IsIPTypeClickable
        {
            get
            {
                return !IsDedicated;
            }
        }


        /// <summary>
        /// True when the profile lists any active addon whose slug contains dedicated_ip. A null
        /// profile, body or addon list gives false through the null-conditional chain.
        /// </summary>
        public static bool IsDedicatedSubscribed
        {
            get
            {
                return AtomModel.Profile?.body?.ActiveAddons?.Any(x => !string.IsNullOrWhiteSpace(x.Slug) && x.Slug.Contains("dedicated_ip")) ?? false;
            }
        }


        private static string _iksEnabled;

        public static string IKSEnabled
        {
            get => _iksEnabled;
            set
            {
                _iksEnabled = value;
                NotifyStaticPropertyChanged("IKSEnabled");
            }
        }

        private static string _isQuantumResistantServer;
        public static string IsQuantumResistantServer
        {
            get => _isQuantumResistantServer;
            set
            {
                _isQuantumResistantServer = value;
                NotifyStaticPropertyChanged("IsQuantumResistantServer");
            }
        }

        /// <summary>
        /// Each write updates Common.UserSettings and saves before notifying, so the value is
        /// persisted at once; IsFeedbackGiven and IsFriendReffered follow the same pattern.
        /// </summary>
        public static int DoAchieved
        {
            get => _doAchieved;
            set
            {
                _doAchieved = value;
                Common.UserSettings.IsDoAchieved = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("DoAchieved");
            }
        }

        private static string _ratingText;

        public static string RatingText
        {
            get => _ratingText;
            set
            {
                _ratingText = value;
                NotifyStaticPropertyChanged("RatingText");
            }
        }

        public static bool IsFeedbackGiven
        {
            get => _isFeedbackGiven;
            set
            {
                _isFeedbackGiven = value;
                Common.UserSettings.IsFeedbackGiven = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("IsFeedbackGiven");
            }
        }

        public static bool IsFriendReffered
        {
            get => _isFriendReffered;
            set
            {
                _isFriendReffered = value;
                Common.UserSettings.IsFriendReffered = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("IsFriendReffered");
            }
        }

        private static string _splitEnabled;

        public static string SplitEnabled
        {
            get => _splitEnabled;
            set
            {
                _splitEnabled = value;
                NotifyStaticPropertyChanged("SplitEnabled");
            }
        }

        /// <summary>
        /// Returns early on an unchanged value, so a two-way binding that writes back the same
        /// value raises no event.
        /// </summary>
        public static bool FlyoutIsOpen
        {
            get => _flyoutIsOpen;

            set
            {
                if (value.Equals(_flyoutIsOpen))
                {
                    return;
                }

                _flyoutIsOpen = value;
                NotifyStaticPropertyChanged("FlyoutIsOpen");
            }
        }

        public static bool FeedbackFlyoutIsOpen
        {
            get => _feedbackflyoutIsOpen;

            set
            {
                if (value.Equals(_feedbackflyoutIsOpen))
                {
                    return;
                }

                _feedbackflyoutIsOpen = value;
                NotifyStaticPropertyChanged("FeedbackFlyoutIsOpen");
            }
        }

        #region Port Forwarding Properties

        private bool _IsDisplayPortsLoader = true;
        /// <summary>
        /// Showing the loader disables the ports control and hiding it enables it again, through
        /// IsEnablePortsClickable.
        /// </summary>
        public bool IsDisplayPortsLoader
        {
            get => _IsDisplayPortsLoader;
            set
            {
                _IsDisplayPortsLoader = value;
                IsEnablePortsClickable = !value;
                NotifyOfPropertyChange(() => IsDisplayPortsLoader);
            }
        }

        private bool _IsEnablePortsClickable;
        public bool IsEnablePortsClickable
        {
            get => _IsEnablePortsClickable;
            set
            {
                _IsEnablePortsClickable = value;
                NotifyOfPropertyChange(() => IsEnablePortsClickable);
            }
        }

        private string _EnabledPortsText;
        public string EnabledPortsText
        {
            get => _EnabledPortsText;
            set
            {
                _EnabledPortsText = value;
                NotifyOfPropertyChange(() => EnabledPortsText);
            }
        }
        #endregion

        #region Network Analysis Properties
        private bool _IsDisplaySpeedMeasurmentLoader = true;
        public bool IsDisplaySpeedMeasurmentLoader
        {
            get => _IsDisplaySpeedMeasurmentLoader;
            set
            {
                _IsDisplaySpeedMeasurmentLoader = value;
                NotifyOfPropertyChange(() => IsDisplaySpeedMeasurmentLoader);
            }
        }

        private string _downloadSpeedInMBs;
        public string DownloadSpeedInMBs
        {
            get => _downloadSpeedInMBs;
            set
            {
                _downloadSpeedInMBs = value;
                NotifyOfPropertyChange(() => DownloadSpeedInMBs);
            }
        }

        private string _uploadSpeedInMBs;
        public string UploadSpeedInMBs
        {
            get => _uploadSpeedInMBs;
            set
            {
                _uploadSpeedInMBs = value;
                NotifyOfPropertyChange(() => UploadSpeedInMBs);
            }
        }
        #endregion


        #region Port Forwarding Properties

        /// <summary>
        /// PortForwardingDetailsStatus is to identify wether we have received Port Forwarding Response
        /// </summary>
        public PortForwardingDetailsStatus PortForwardingDetailsStatus { get; set; }

        /// <summary>
        /// 3 time attempts count for PF
        /// </summary>
        public static int PFFailedAttemtps { get; set; } = 0;


        private bool _IsPFRetryEnabled;
        /// <summary>
        /// Order matters in the true branch. Setting IsDisplayPortsLoader to false first makes the
        /// ports control clickable, and the next line turns it off again, so a retry state leaves
        /// it disabled. False only re-enables the control and leaves the loader as it is.
        /// </summary>
        public bool IsPFRetryEnabled
        {
            get => _IsPFRetryEnabled;
            set
            {
                _IsPFRetryEnabled = value;
                if (value)
                {
                    IsDisplayPortsLoader = false;
                    IsEnablePortsClickable = false;
                }
                else
                    IsEnablePortsClickable = true;

                NotifyOfPropertyChange(() => IsPFRetryEnabled);
            }
        }

        #endregion

        #region Clear Status
        /// <summary>
        /// Resets location, traffic and protocol display to disconnected defaults, clears several
        /// AtomModel server fields and the PF attempt count, and stops Graph_Timer when one exists.
        /// Each assignment goes through its setter, so bound views refresh. An empty Ip reads back
        /// as the fetching text.
        /// </summary>
        public static void ClearStatus()
        {
            Country = string.Empty;
            DisplayCity = string.Empty;
            IsNotCity = true;
            Ip = string.Empty;
            City = string.Empty;
            Flag = string.Empty;
            FlagBorder = 0;
            Heading = string.Empty;
            IsSessionRate = false;
            AtomModel.ShowCancelButton = false;
            AtomModel.ServerIP = string.Empty;
            AtomModel.ServerAddress = string.Empty;
            AtomModel.DialedProtocol = string.Empty;
            Duration = string.Empty;
            BytesReceived = 0;
            BytesSent = 0;
            // Units restart at KB to match the zeroed byte counts.
            MeasureUnitRcv = "KB";
            MeasureUnitSent = "KB";
            IKSEnabled = string.Empty;
            // A new ProtocolModel supplies the default slug, so whatever that type initialises
            // ProtocolSlug to becomes the selected protocol.
            SelectedProtocol = new ProtocolModel().ProtocolSlug;
            Obfuscation = string.Empty;
            FlyoutIsOpen = false;
            IsDisplayStatusMessage = false;
            IsDisplayStatusLoader = false;
            Common.UtcError = null;
            PFFailedAttemtps = 0;
            if (Graph_Timer != null)
            {
                Graph_Timer.Stop();
            }

        }

        #endregion
        #region Methods for favorite star icon

        /// <summary>
        /// Marks the favorite star by comparing the current status with the saved favorites. It
        /// matches the country name for country or quick-connect origins and the city name for city
        /// origins. Other origins leave IsFavorite unchanged, and names must match exactly with the
        /// same case.
        /// </summary>
        public void SetFavoriteIcon(StatusModel currentStatus)
        {
            // Creates the shared list when it is absent, so the Any calls below never run on null.
            if (Common.lstFavoriteLocation == null)
            {
                Common.lstFavoriteLocation = new List<LocationModel>();
            }

            if (AtomModel.connectingFrom == ConnectingFrom.Country || AtomModel.connectingFrom == ConnectingFrom.Quickconnect)
            {
                IsFavorite = Common.lstFavoriteLocation.Any(x => x.Name == currentStatus.Country);
            }
            else if (AtomModel.connectingFrom == ConnectingFrom.City)
            {
                IsFavorite = Common.lstFavoriteLocation.Any(x => x.Name == currentStatus.City);
            }
        }

        #endregion

        /// <summary>
        /// Get correct location data for display
        /// </summary>
        /// <param name="currentStatus"></param>
        public void SetCountryCityFlag(StatusModel currentStatus)
        {
            // Disconnected with no country: clear the location fields and show either the
            // fetching-recommended-server message or nothing, then stop.
            if (string.IsNullOrEmpty(currentStatus.Country) && currentStatus.CurrentStatus == GARVAREN.Entity.Enums.CurrentStatus.Disconnected)
            {
                Country = string.Empty;
                City = string.Empty;
                DisplayCity = string.Empty;
                IsNotCity = true;
                Flag = string.Empty;
                FlagBorder = 0;

                if (currentStatus.IsFetchingFastestServer)
                {
                    StatusMessage = Resources.FetchingRecommendedServer;
                    IsDisplayStatusMessage = true;
                    IsDisplayStatusLoader = true;
                    IsFastestServerAvailable = false;
                }
                else
                {
                    IsDisplayStatusMessage = false;
                    IsDisplayStatusLoader = false;
                }

                return;
            }
            else if (String.IsNullOrEmpty(currentStatus.Country) && currentStatus.CurrentStatus == GARVAREN.Entity.Enums.CurrentStatus.Connected && !currentStatus.IsIpUpdate)
            {
                // Connected, but the country is still unknown and this is not an IP update: show
                // the fetching location loader, leave the previous location fields untouched and
                // stop.
                StatusMessage = Resources.FetchingLocationlbl;
                IsDisplayStatusLoader = true;
                IsDisplayStatusMessage = true;
                ShowFetchingMessage = true;
                NotifyStaticPropertyChanged("ShowFetchingMessage");
                return;
            }

            // Country from the status wins. When it is empty and the connection came from a
            // country or dedicated location, the pre-connection location name fills in; otherwise
            // Country keeps its last value.
            if (!string.IsNullOrEmpty(currentStatus.Country))
            {
                Country = currentStatus.Country;
            }
            else if (currentStatus.CurrentStatus == GARVAREN.Entity.Enums.CurrentStatus.Connected &&
                     (AtomModel.connectingFrom == ConnectingFrom.Country ||
                      AtomModel.connectingFrom == ConnectingFrom.Dedicated))
            {
                Country = AtomModel.BeforeConnectionLocation;
            }

            // City follows the same rule, using the pre-connection name only for city connections.
            if (!string.IsNullOrEmpty(currentStatus.City))
            {
                City = currentStatus.City;
            }
            else if (currentStatus.CurrentStatus == GARVAREN.Entity.Enums.CurrentStatus.Connected &&
                     (AtomModel.connectingFrom == ConnectingFrom.City))
            {
                City = AtomModel.BeforeConnectionLocation;
            }


            // Ip is always copied, even when empty, in which case the Ip getter shows the fetching
            // text.
            Ip = currentStatus.Ip;

            if (!string.IsNullOrEmpty(currentStatus.Flag))
            {
                Flag = currentStatus.Flag;
                FlagBorder = 1;
            }

            // From here the location can be shown, so the loader and message are hidden.
            IsDisplayStatusLoader = false;
            IsDisplayStatusMessage = false;
            IsFastestServerAvailable = currentStatus.IsFastestServerAvailable;
            Atomstatus = AtomModel.ShowCancelButton;

            // When the city is found in AtomModel.Cities by case-insensitive name, its country
            // slug selects the country, which then overrides Flag, Country and DisplayCity.
            // Example: a Paris record with slug fr and a country France with slug FR gives Country
            // France and DisplayCity Paris, FR.
            if (!string.IsNullOrEmpty(City))
            {
                if (AtomModel.Cities?.Any(x => x.Name.ToLower() == City.ToLower()) == true)
                {
                    string countryslug = AtomModel.Cities.FirstOrDefault(x => x.Name.ToLower() == City.ToLower()).CountrySlug;

                    if (!string.IsNullOrEmpty(countryslug) &&
                        AtomModel.Countries.Any(x => x.CountrySlug.ToLower() == countryslug.ToLower()))
                    {
                        CountryModel model = AtomModel.Countries.FirstOrDefault(x => x.CountrySlug.ToLower() == countryslug.ToLower());
                        Flag = model.Flag;
                        FlagBorder = 1;
                        Country = model.Name;
                        DisplayCity = City + ", " + model.CountrySlug;
                        IsNotCity = false;
                    }
                    else
                    {
                        // When the slug is empty or matches no country, this falls back to the
                        // recently connected location. CityCountryName takes its city name, or
                        // that country's fastest city name when it has no city, and HasCities
                        // comes from that country.
                        CountryModel country = AtomModel.Countries
                            .Where(x => x.Name == RecentlyConnected.Country?.Name).FirstOrDefault();
                        CityCountryName = (RecentlyConnected.City == null) ? country?.FastestCityName : RecentlyConnected.City.Name;
                        HasCities = country?.HasCities ?? false;

                    }
                }
            }

            // The flag is looked up by Country name only when the status carried no flag, so a
            // flag set by the city lookup above may be set again from the country found by name.
            if (string.IsNullOrEmpty(currentStatus.Flag))
            {
                if (!string.IsNullOrEmpty(Country))
                {
                    if (AtomModel.Countries.Any(x => x.Name.ToLower() == Country.ToLower()))
                    {
                        Flag = AtomModel.Countries.FirstOrDefault(x => x.Name.ToLower() == Country.ToLower()).Flag;
                        FlagBorder = 1;
                    }
                }
            }
        }

        /// <summary>
        /// While CurrentStatus is the connecting text, the getter returns false whatever was
        /// stored, so a value set during connecting shows once the status changes. The setter also
        /// raises IsDisplayLocation, which is its negation.
        /// </summary>
        public static bool IsDisplayStatusMessage
        {
            get
            {
                if (CurrentStatus == Resources.ConnectionStatusConnecting)
                    return false;
                else return _isDisplayStatusMessage;
            }
            set
            {
                _isDisplayStatusMessage = value;
                NotifyStaticPropertyChanged("IsDisplayStatusMessage");
                NotifyStaticPropertyChanged("IsDisplayLocation");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
            }
        }

        public static bool IsDisplayRecommendedLabel
        {
            get
            {
                return false;
            }
        }

        public static bool IsDisplayLocation
        {
            get
            {
                return !IsDisplayStatusMessage;
            }
        }


        private string _AutomationId;

        public string AutomationId
        {
            set => _AutomationId = value;
            get => _AutomationId;
        }

        /// <summary>
        /// Identifier text built from Country and the favorite flag, for example
        /// Peru_FavDashboard_True.
        /// </summary>
        public string FavDashboardAutomationId => string.Format("{0}_FavDashboard_{1}", Country, IsFavorite);


        /// <summary>
        /// Also raises HideFavoriteButton for views bound to it.
        /// </summary>
        public static bool IsFastestServerAvailable
        {
            get => _isFastestServerAvailable;

            set
            {
                _isFastestServerAvailable = value;
                NotifyStaticPropertyChanged("IsFastestServerAvailable");
                NotifyStaticPropertyChanged("HideFavoriteButton");
            }
        }

        public static string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                NotifyStaticPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Uses the same connecting override as IsDisplayStatusMessage: false while connecting,
        /// otherwise the stored value.
        /// </summary>
        public static bool IsDisplayStatusLoader
        {
            get
            {
                if (CurrentStatus == Resources.ConnectionStatusConnecting)
                    return false;
                else return _isDisplayStatusLoader;
            }
            set
            {
                _isDisplayStatusLoader = value;
                NotifyStaticPropertyChanged("IsDisplayStatusLoader");
            }
        }

        public static bool HideFavoriteButton
        {
            get
            {
                return true;
            }
        }

      #region statusPageMessage
        public DrawingImage displayImage;
        /// <summary>
        /// Instance property, so it is raised through Screen by name rather than through the static
        /// event.
        /// </summary>
        public DrawingImage DisplayImage
        {
            get => displayImage;
            set
            {
                displayImage = value;
                NotifyOfPropertyChange("DisplayImage");
            }
        }

        /// <summary>
        /// Reads the application resource keyed by DisplayName plus _selected; a key not present
        /// yields null.
        /// </summary>
        public DrawingImage DisplayNameHover => (DrawingImage)Application.Current.Resources[DisplayName + "_selected"];

        public DrawingImage DisplayNameSelected => (DrawingImage)Application.Current.Resources[DisplayName + "_selected"];

        private string _DisplayItemName;
        public string DisplayItemName
        {
            get => _DisplayItemName;
            set
            {
                _DisplayItemName = value;
            }
        }
        private string _unreadNotificationCount;
        public string UnreadNotificationCount
        {
            get => _unreadNotificationCount;
            set
            {
                _unreadNotificationCount = value;
                NotifyOfPropertyChange("UnreadNotificationCount");
            }
        }

        #endregion

        private IMessageBoxViewer _MessageBoxViewer;

        /// <summary>
        /// Resolved from IoC on first access and cached per instance.
        /// </summary>
        public IMessageBoxViewer MessageBoxViewer
        {
            get
            {
                if (_MessageBoxViewer == null)
                {
                    _MessageBoxViewer = IoC.Get<IMessageBoxViewer>();
                }
                return _MessageBoxViewer;
            }
        }

        public static IQuickConnectView _view { get; set; }

        internal BindableCollection<string> _sortingOptionsDropDown;
        public BindableCollection<string> SortingOptionsDropDown
        {
            get => _sortingOptionsDropDown;
            set
            {
                _sortingOptionsDropDown = value;
                NotifyOfPropertyChange(() => SortingOptionsDropDown);
            }
        }

        /// <summary>
        /// Shows a modal dialog with the given text, or the default expired-account resource when
        /// the text is empty. On the primary choice it opens the browser at a link built by
        /// Common.GenerateLink. A dialog closed without a response returns Tertiary.
        /// </summary>
        public MessageBoxResponse ShowAccountExpiredMessage(string message)
        {
            Logger.Info("ConnectionStatus - ShowAccountExpiredMessage - " + "message:" + message);
            var messageBox = new ViewModels.MessageBoxViewModel { Message = string.IsNullOrEmpty(message) ? Resources.AccountExpiredMessage : message };
            // ShowDialog blocks until the dialog closes, so the response read below is the user's
            // choice.
            new WindowManager().ShowDialog(messageBox);
            if (messageBox.MessageBoxResponse == MessageBoxResponse.Primary)
            {
                BrowserHelper.OpenBrowser("", Common.GenerateLink("https://auth.provider.example/realms/Members/protocol/openid-connect/auth?client_id=YOUR_CLIENT_ID&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.provider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=YOUR_STATE&code_challenge=YOUR_CODE_CHALLENGE&code_challenge_method=S256"), true);
            }
            return messageBox.MessageBoxResponse ?? MessageBoxResponse.Tertiary;
        }

        /// <summary>
        /// Same flow as ShowAccountExpiredMessage, with a different default message resource.
        /// </summary>
        public MessageBoxResponse ShowGigaNewsAccountExpiredMessage(string message)
        {
            Logger.Info("ConnectionStatus - ShowGigaNewsAccountExpiredMessage - " + "message:" + message);
            var messageBox = new ViewModels.MessageBoxViewModel { Message = string.IsNullOrEmpty(message) ? Resources.GigaAccountExpiredMessage : message };
            new WindowManager().ShowDialog(messageBox);
            if (messageBox.MessageBoxResponse == MessageBoxResponse.Primary)
            {
                BrowserHelper.OpenBrowser("", Common.GenerateLink("https://auth.provider.example/realms/Members/protocol/openid-connect/auth?client_id=YOUR_CLIENT_ID&scope=openid%20email%20profile&response_type=code&redirect_uri=https%3A%2F%2Fmy.provider.example%2Fapi%2Fauth%2Fcallback%2Fkeycloak&state=YOUR_STATE&code_challenge=YOUR_CODE_CHALLENGE&code_challenge_method=S256"), true);
            }
            return messageBox.MessageBoxResponse ?? MessageBoxResponse.Tertiary;
        }

        /// <summary>
        /// Show purchase Popup
        /// </summary>
        public async void ShowAccountWithNoSubscriptionMessage(PurchasePopupVia via)
        {
            // Marshals the prompt onto the UI dispatcher so it can be raised from other threads.
            // When the result is OK, it opens the pricing page through Common.GenerateLink.
            // Because the method is async void, callers cannot await it and exceptions are not
            // returned to them.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (MessageBoxExtended.Show(Resources.AccountWithNoSubscriptionMessage, Resources.MessageBoxAlertCaption,
                    MessageBoxButton.YesNo, Resources.GARVARENAlert, false, Resources.BuyNowButtonText, Resources.Cancel) == MessageBoxResult.OK)
                {
                         BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.provider.example/pricing"), true);
                }
            });
        }

        /// <summary>
        /// Placeholder text for both speeds until a measurement is assigned.
        /// </summary>
        internal void SetDefaultValueOfDownloadAndUploadSpeed()
        {
            DownloadSpeedInMBs = "--.-- Mb/s";
            UploadSpeedInMBs = "--.-- Mb/s";
        }

        #region test speed
        private static bool _showSpeedTestProgressRingBeforeConnection;
        private static bool _showSpeedTestProgressRingDuringConnection;

        /// <summary>
        /// Not set inside this class. The during-connection ring below is set by the IsConnected
        /// setter.
        /// </summary>
        public static bool ShowSpeedTestProgressRingBeforeConnection
        {
            get => _showSpeedTestProgressRingBeforeConnection;
            set
            {
                _showSpeedTestProgressRingBeforeConnection = value;
                NotifyStaticPropertyChanged("ShowSpeedTestProgressRingBeforeConnection");
            }
        }

        public static bool ShowSpeedTestProgressRingDuringConnection
        {
            get => _showSpeedTestProgressRingDuringConnection;
            set
            {
                _showSpeedTestProgressRingDuringConnection = value;
                NotifyStaticPropertyChanged("ShowSpeedTestProgressRingDuringConnection");
            }
        }
        #endregion
    }
}
