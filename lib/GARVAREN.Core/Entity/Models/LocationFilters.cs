namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// The filters the last connection was made with, used again by "change server".
    /// </summary>
    public class LocationFilters
    {
        public bool? IsObfFilter { get; set; }

        public bool? IsQRFilter { get; set; }

        public bool? IsP2PFilter { get; set; }
    }
}
