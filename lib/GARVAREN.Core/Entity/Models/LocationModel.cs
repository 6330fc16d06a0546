using System;
using System.Collections.Generic;
using System.Linq;
using GARVAREN.Entity.Enums;

namespace GARVAREN.Entity.Models
{
    /// <summary>
    /// A recent or favorite location (a country, or a city when IsCity), or the fastest location.
    /// </summary>
    public class LocationModel : LocationsBaseModel
    {
        public bool IsCity { get; set; }

        public CityModel City { get; set; }

        public CountryModel Country { get; set; }

        /// <summary>
        /// False when no server of the selected protocol is there.
        /// </summary>
        public bool ProtocolSupported { get; set; }

        public DateTime DateCreated { get; set; }

        public string Ip { get; set; }

        public List<LocationFilter> ActiveFiltersWhenAdded { get; set; }

        public string DisplayNameWithSlug => IsCity ? Name + ", " + CountrySlug : Name;

        /// <summary>
        /// True when the location was added with exactly these filters on.
        /// </summary>
        public bool IsAddedWithFilters(List<LocationFilter> filters)
        {
            return (AddedWithObfFilter == true) == filters.Contains(LocationFilter.Obfuscate)
                && (AddedWithP2pFilter == true) == filters.Contains(LocationFilter.P2P)
                && (AddedWithQRFilter == true) == filters.Contains(LocationFilter.QR)
                && (AddedWithTorFilter == true) == filters.Contains(LocationFilter.Tor)
                && (AddedWithVirtualFilter == true) == filters.Contains(LocationFilter.Virtual);
        }
    }
}
