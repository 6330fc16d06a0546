// Stand-in for the VPN SDK (Atom SDK): the location inventory, read from inventory.json shipped inside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AtomSdk
{
    public class Protocol
    {
        public string Slug { get; set; }

        public string Name { get; set; }
    }

    public class Country
    {
        public string Slug { get; set; }

        public string Name { get; set; }

        public string Flag { get; set; }

        public int Rank { get; set; }
    }

    public class City
    {
        public string Slug { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }
    }

    /// <summary>
    /// A VPN server (or a dedicated IP) with its latency in ms, the protocols it serves and its server types.
    /// </summary>
    public class Server
    {
        public string Host { get; set; }

        public string Ip { get; set; }

        public string City { get; set; }

        public int Latency { get; set; }

        public List<string> Protocols { get; set; } = new List<string>();

        public bool P2P { get; set; }

        public bool Obfuscated { get; set; }

        public bool QuantumResistant { get; set; }

        public bool Tor { get; set; }

        public bool Virtual { get; set; }

        /// <summary>
        /// Connections to this server come up but pass no traffic: the SDK reports them as unable to browse.
        /// </summary>
        public bool UnableToBrowse { get; set; }

        public bool Serves(string protocolSlug)
        {
            return Protocols.Contains(protocolSlug);
        }
    }

    public class Inventory
    {
        public List<Protocol> Protocols { get; set; } = new List<Protocol>();

        public List<Country> Countries { get; set; } = new List<Country>();

        public List<City> Cities { get; set; } = new List<City>();

        public List<Server> Servers { get; set; } = new List<Server>();

        public List<Server> DedicatedIps { get; set; } = new List<Server>();

        public static Inventory Load()
        {
            using (var stream = typeof(Inventory).Assembly.GetManifestResourceStream("AtomSdk.inventory.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Inventory>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The protocol with this slug or name (any case), or null.
        /// </summary>
        public Protocol FindProtocol(string slugOrName)
        {
            return Protocols.FirstOrDefault(p => Same(p.Slug, slugOrName) || Same(p.Name, slugOrName));
        }

        public Country FindCountry(string slugOrName)
        {
            return Countries.FirstOrDefault(c => Same(c.Slug, slugOrName) || Same(c.Name, slugOrName));
        }

        public City FindCity(string slugOrName)
        {
            return Cities.FirstOrDefault(c => Same(c.Slug, slugOrName) || Same(c.Name, slugOrName));
        }

        public City CityOf(Server server)
        {
            return Cities.First(c => c.Slug == server.City);
        }

        public Country CountryOf(City city)
        {
            return Countries.First(c => c.Slug == city.Country);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
