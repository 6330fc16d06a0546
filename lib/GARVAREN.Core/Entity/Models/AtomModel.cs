using System.Collections.Generic;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models.DTO;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// State of the running session shared by the screens and the VPN service: the account,
    /// the location inventory, and the connection being made or held.
    /// </summary>
    public static class AtomModel
    {
        #region Account

        public static bool IsLoggedIn { get; set; }

        public static string Username { get; set; }

        public static string Password { get; set; }

        public static string UUID { get; set; }

        public static string ClientId { get; set; }

        public static string UserToken { get; set; }

        public static string AuthorizeClientId { get; set; }

        public static string AuthorizeClientSecret { get; set; }

        /// <summary>
        /// The account profile (GetUserProfile), or the login reply when that is newer.
        /// </summary>
        public static LoginReply Profile { get; set; }

        public static int RandomBit { get; set; }

        #endregion

        #region Locations

        public static List<CountryModel> Countries { get; set; }

        public static List<CityModel> Cities { get; set; }

        public static List<ProtocolModel> Protocols { get; set; }

        public static CountryModel FastestCountry { get; set; }

        public static LocationModel FastestLocation { get; set; }

        public static List<LocationModel> LocationsRecent { get; set; } = new List<LocationModel>();

        public static List<LocationModel> LocationsRecentCache { get; set; }

        /// <summary>
        /// Names of recent locations to mark favorite once the connection ends.
        /// </summary>
        public static List<string> PendingToMarkFavorite { get; set; }

        public static List<LocationFilter> locationFilters { get; set; }

        /// <summary>
        /// The protocol the locations are listed for: a protocol name or "automatic".
        /// </summary>
        public static string protoselection { get; set; }

        #endregion

        #region Connection

        public static bool ISSDKInitialized { get; set; }

        public static bool IsEventsRegister { get; set; }

        public static bool IsConnected { get; set; }

        public static bool IsConnecting { get; set; }

        public static bool IsDisconnected => !IsConnected && !IsConnecting;

        /// <summary>
        /// A disconnect that a new connection follows at once.
        /// </summary>
        public static bool IsDisconnecting { get; set; }

        public static bool IsCancelled { get; set; }

        public static bool StartConnecting { get; set; }

        public static bool ShowCancelButton { get; set; }

        public static bool IsInternetDown { get; set; }

        /// <summary>
        /// The VPN was connected when the app last closed.
        /// </summary>
        public static bool BackgroundVpnStatus { get; set; }

        public static ConnectingFrom connectingFrom { get; set; }

        public static ConnectingFrom LastConnectionType { get; set; }

        public static ConnectedTo ConnectedTo { get; set; }

        public static ConnectedTo LastConnectedTo { get; set; }

        public static SelectedInterfaceScreen selectedInterfaceScreen { get; set; }

        public static ConnectionInitiatedBy connectionInitiatedBy { get; set; }

        public static LocationFilters LastConnectionLocationFilters { get; set; } = new LocationFilters();

        public static string BeforeConnectionLocation { get; set; }

        public static string AfterConnectionLocation { get; set; }

        public static string LastConnectedCountryName { get; set; }

        public static string LastConnectedCityName { get; set; }

        public static List<ServerPreference> UserPreferenceServers { get; set; }

        public static string SelectedProtocol { get; set; }

        public static string DialedProtocol { get; set; }

        public static string DialedProtocolForConnectionDetails { get; set; }

        public static string ServerIP { get; set; }

        public static string ServerAddress { get; set; }

        public static bool IsObfuscatedServer { get; set; }

        public static bool IsQuantumResistantServer { get; set; }

        public static long LastByteSent { get; set; }

        public static long LastByteRecieved { get; set; }

        #endregion

        #region Settings of the session

        public static bool IsIksEnable { get; set; }

        /// <summary>
        /// The SDK's kill switch is on: asked for by the connection being made, or blocking after it failed.
        /// </summary>
        public static bool IsIksEnableAtAtom { get; set; }

        public static bool IsSplitEnable { get; set; }

        public static List<ApplicationListModel> SelectedAppsForSplit { get; set; }

        public static bool IsEnableNetworkAnalysis { get; set; }

        public static bool IsSameExperienceCheckEnable { get; set; }

        #endregion

        #region Screens

        public static TabScreen ActiveTab { get; set; }

        public static bool IsBannerManuallyClosed { get; set; }

        public static bool ShowAppSurvey { get; set; }

        public static UpdateType UpdateType { get; set; }

        public static bool IsUpdateForced { get; set; }

        public static bool IsAutoUpdateEnabled { get; set; }

        #endregion
    }
}
