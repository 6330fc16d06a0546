namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// An entry of the "connect on launch to" list.
    /// </summary>
    public class AutoConnectOptionModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string OptionSlug { get; set; }

        public bool IsActive { get; set; }
    }
}
