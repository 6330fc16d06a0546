using GARVAREN.Entity.Enums;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A location the user connected to, dialled again by "change server".
    /// </summary>
    public class ServerPreference
    {
        public string LocationSlug { get; set; }

        public string SelectedProtocol { get; set; }

        public ConnectingFrom ConnectingFrom { get; set; }
    }
}
