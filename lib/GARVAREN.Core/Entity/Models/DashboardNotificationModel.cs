namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A notice from the provider shown on the dashboard.
    /// </summary>
    public class DashboardNotificationModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>Text of the notice's button.</summary>
        public string CTATitle { get; set; }
        /// <summary>What the button does ("open_url").</summary>
        public string Action { get; set; }
        /// <summary>Where the button leads.</summary>
        public string Destination { get; set; }
    }
}
