using GARVAREN.Entity.Enums;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The location a connection had when it ended, for the recent locations list.
    /// </summary>
    public class AfterConnectionModel
    {
        public ConnectingFrom ConnectionType { get; set; }

        public string CountryName { get; set; }

        public string City { get; set; }

        /// <summary>
        /// The server the connection used.
        /// </summary>
        public string NasIdentifier { get; set; }

        public bool GotThumbsUp { get; set; }

        public bool GotThumbsDown { get; set; }
    }
}
