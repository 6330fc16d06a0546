/*
 * A city location that adds nothing to the shared location fields.
 */
namespace GARVAREN.Entity.Models
{
    public class CityModel : LocationsBaseModel
    {
    }
}
