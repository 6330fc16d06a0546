namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A platform the VPN app can be set up on, with its setup page.
    /// </summary>
    public class DevicesModel
    {
        public string Title { get; set; }

        public string ImageUri { get; set; }

        public string URL { get; set; }
    }
}
