/*
 * Stores the saved settings as plain auto-properties with no logic. A new instance starts with
 * automatic protocol, fallback, IKS, alerts, the minimize-to-tray notice, ping values and the
 * all-servers filter on. Every other bool starts false and the numbers start at 0. The login
 * reply, the selected location, the sort option and the lists start null.
 */
using System.Collections.Generic;
using GARVAREN.Entity.Models.DTO;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The user's settings and saved state, kept between runs (Common.UserSettings).
    /// </summary>
    public class UserSettings
    {
        public LoginReply loginReply { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool AutoConnect { get; set; }

        /// <summary>
        /// Only Name is set, to the Description text of AutoConnectOption.FastestLocation; Id,
        /// DisplayName, OptionSlug and IsActive keep their defaults.
        /// </summary>
        public AutoConnectOptionModel SelectedAutoConnectOption { get; set; } = new AutoConnectOptionModel
        {
            Name = "Recommended Location"
        };

        public LocationModel AutoConnectSelectedLocation { get; set; }

        public bool IsAutomaticProtocol { get; set; } = true;

        /// <summary>
        /// Starts as an empty ProtocolModel rather than null, so its Name and ProtocolSlug are null
        /// until a protocol is saved.
        /// </summary>
        public ProtocolModel SelectedProtocol { get; set; } = new ProtocolModel();

        public bool IsConnectToFallback { get; set; } = true;

        public bool IsLocalLanEnabled { get; set; }

        public bool IsIksEnable { get; set; } = true;

        public bool IsSplitEnable { get; set; }

        public List<ApplicationListModel> SelectedApps { get; set; }

        public bool ShowAlerts { get; set; } = true;

        public bool IsShowMinimizeToTrayNotification { get; set; } = true;

        public bool IsShowPingValues { get; set; } = true;

        public bool IsEnableNetworkAnalysis { get; set; }

        public bool IsSameExperienceCheckEnable { get; set; }

        /// <summary>
        /// Location filters of the locations list.
        /// </summary>
        public bool AllServers { get; set; } = true;

        /// <summary>
        /// These specific filters all start false, while AllServers above starts true.
        /// </summary>
        public bool P2PServer { get; set; }

        public bool TorServer { get; set; }

        public bool VirtualServer { get; set; }

        public bool QRServer { get; set; }

        public bool ObfuscatedServer { get; set; }

        public string LastSortedOption { get; set; }

        /// <summary>
        /// The servers of the last connection, dialled again by "change server".
        /// </summary>
        public List<ServerPreference> UserPreferenceServers { get; set; }

        public int NumberOfSessions { get; set; }

        public int IsDoAchieved { get; set; }

        public bool IsFeedbackGiven { get; set; }

        public bool IsFriendReffered { get; set; }

        public int RandomBit { get; set; }

        public bool IsRandomBitGenerated { get; set; }
    }
}
