/*
 * A country location with its cities, its fastest city's name and a recommendation flag.
 */
using System.Collections.Generic;

namespace GARVAREN.Entity.Models
{
    public class CountryModel : LocationsBaseModel
    {
        public List<CityModel> Cities { get; set; }

        public bool HasCities { get; set; }

        public string FastestCityName { get; set; }

        public bool IsRecommendedCountry { get; set; }
    }
}
