namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The account's dedicated IP as the locations list shows it.
    /// </summary>
    public class DedicatedIPModel
    {
        public string IP { get; set; }

        public string Host { get; set; }

        public string CountryName { get; set; }

        public string CountrySlug { get; set; }

        public int Latency { get; set; }

        public bool ShowPing { get; set; }
    }
}
