namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// What a country, a city and a saved location have in common: the name, the servers' features,
    /// the ping and how the user marked it.
    /// </summary>
    public class LocationsBaseModel
    {
        public string Name { get; set; }

        public string CountrySlug { get; set; }

        public string Flag { get; set; }

        public int Rank { get; set; }

        /// <summary>
        /// Ping in milliseconds, 0 when unknown.
        /// </summary>
        public int Latency { get; set; }

        public bool ShowPing { get; set; }

        public bool IsP2P { get; set; }

        public bool IsObfuscatedServer { get; set; }

        public bool IsQrServer { get; set; }

        public bool IsTorServer { get; set; }

        public bool IsVirtual { get; set; }

        public bool IsFavorite { get; set; }

        public string FavImgSource { get; set; }

        /// <summary>
        /// The server of the last connection here, and how the user rated it.
        /// </summary>
        public string NasIdentifier { get; set; }

        public bool GotThumbsUp { get; set; }

        public bool GotThumbsDown { get; set; }

        /// <summary>
        /// The location filters that were on when the location was connected or marked favorite.
        /// </summary>
        public bool? AddedWithObfFilter { get; set; }

        public bool? AddedWithP2pFilter { get; set; }

        public bool? AddedWithQRFilter { get; set; }

        public bool? AddedWithTorFilter { get; set; }

        public bool? AddedWithVirtualFilter { get; set; }

        public bool FromTrayIcon { get; set; }

        public bool IsFromDashboardRecentBox { get; set; }
    }
}
