/*
 * A protocol with its display name and its slug.
 */
namespace GARVAREN.Entity.Models
{
    public class ProtocolModel
    {
        public string Name { get; set; }

        public string ProtocolSlug { get; set; }
    }
}
