namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A program chosen for split tunneling.
    /// </summary>
    public class ApplicationListModel
    {
        public string Name { get; set; }

        public string Path { get; set; }
    }
}
