using System.Collections.Generic;
using GARVAREN.Entity.Enums;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A VPN state change or a traffic update, as the status panel (ConnectionStatusViewModel) reads it.
    /// </summary>
    public class StatusModel
    {
        public CurrentStatus CurrentStatus { get; set; }

        public string StatusString { get; set; }

        public string Country { get; set; }

        public string City { get; set; }

        public string Flag { get; set; }

        /// <summary>
        /// The IP address the user appears with.
        /// </summary>
        public string Ip { get; set; }

        public string ServeIP { get; set; }

        public bool IsIpUpdate { get; set; }

        public bool IsPaused { get; set; }

        /// <summary>
        /// Connected, but unable to browse.
        /// </summary>
        public bool IsUTBOccured { get; set; }

        public bool IsFromReconnectOnLaunch { get; set; }

        public bool IsFetchingFastestServer { get; set; }

        public bool IsFastestServerAvailable { get; set; }

        public bool IsFavorite { get; set; }

        public bool ErrorOccured { get; set; }

        public int ErrorCode { get; set; }

        /// <summary>
        /// The kill switch blocks the internet after the connection failed.
        /// </summary>
        public bool IsIksEnable { get; set; }

        public Dictionary<string, object> MixPanelPropertiesDictionary { get; set; }

        public double BytesRecieved { get; set; }

        public string MeasureUnitRcv { get; set; }

        public double BytesSent { get; set; }

        public string MeasureUnitSent { get; set; }
    }
}
