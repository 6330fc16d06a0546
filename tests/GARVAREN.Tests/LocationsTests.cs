using System.Collections.Concurrent;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Helper;
using GARVAREN.Service.Services;
using Xunit;

namespace GARVAREN.Tests
{
    /// <summary>
    /// The Locations screen's service side: the lists CountriesConnectViewModel shows and filters, and a favourite kept
    /// across a restart. Alone in its collection, for it sets the session state (AtomModel) that AtomServiceTests sets too.
    /// </summary>
    [CollectionDefinition(nameof(LocationsTests), DisableParallelization = true)]
    [Collection(nameof(LocationsTests))]
    public class LocationsTests : IDisposable
    {
        private readonly AtomService _atom = new AtomService();
        private readonly BlockingCollection<StatusModel> _statuses = new BlockingCollection<StatusModel>();
        private readonly string _folder = Directory.CreateTempSubdirectory("garvaren-locations-").FullName;

        public LocationsTests()
        {
            AtomModel.IsIksEnable = false;
            AtomModel.Username = "vpn-user";
            AtomModel.Password = "vpn-password";
            _atom.StatusChanged += _statuses.Add;
            _atom.RegisterEvents();
            _atom.Initialize("YOUR_PARTNER_SDK_HASH", "GARVAREN_VPN").Wait();
            _atom.SetCredentials();
        }

        public void Dispose()
        {
            if (_atom.GetConnectedLocation() != null)
            {
                _atom.Disconnect();
                while (_statuses.TryTake(out var status, TimeSpan.FromSeconds(5)) && status.CurrentStatus != CurrentStatus.Disconnected)
                {
                }
            }
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The ping shown is that of the location's fastest server of the protocol; the flags that the filter predicates
        /// (IsObfuscatedServer=true, IsVirtual=true ...) read are those of its servers of the protocol.
        /// </summary>
        [Fact]
        public async Task PingsAndServerTypeFlags_AreThoseOfTheProtocolsServers()
        {
            var ikev2 = await _atom.GetCountriesWithPingByProtocol("IKEv2");
            var wireGuard = await _atom.GetCountriesWithPingByProtocol("WireGuard");
            Assert.Equal((18, 26), (ikev2.Single(c => c.Name == "Germany").Latency, wireGuard.Single(c => c.Name == "Germany").Latency));
            Assert.Equal(new[] { "United States", "Germany" }, ikev2.Where(c => c.IsObfuscatedServer).Select(c => c.Name));
            Assert.Equal(new[] { "Germany" }, wireGuard.Where(c => c.IsObfuscatedServer).Select(c => c.Name));
            Assert.DoesNotContain(ikev2, c => c.IsVirtual);
            Assert.Equal(new[] { "United States", "Brazil" }, (await _atom.GetCountriesWithPingByProtocol("UDP")).Where(c => c.IsVirtual).Select(c => c.Name));

            Assert.Equal(new[] { "Berlin", "Chicago", "London" }, (await _atom.GetCitiesByProtocol("IKEv2")).Where(c => c.IsP2P).Select(c => c.Name));
        }

        /// <summary>
        /// A city marked favourite with the P2P filter on (Common.SaveFavorites), read back at the next start
        /// (Common.ReadFavoriteJson) and connected as ConnectFavoriteFromSidePanel does: with the filters it was added with.
        /// </summary>
        [Fact]
        public async Task AFavouriteKeptAcrossARestart_ConnectsWithTheFilterItWasAddedWith()
        {
            var file = Path.Combine(_folder, "favorites.json");
            JsonStore.Write(file, new List<LocationModel> { new LocationModel { Name = "London", CountrySlug = "gb", IsCity = true, IsFavorite = true, AddedWithP2pFilter = true } });

            var favourite = Assert.Single(JsonStore.Read<List<LocationModel>>(file));
            await _atom.ConnectCity(favourite.Name, "Automatic", false, false, favourite.NasIdentifier, favourite.GotThumbsUp, favourite.GotThumbsDown, false,
                favourite.AddedWithObfFilter, favourite.AddedWithTorFilter, favourite.AddedWithQRFilter, favourite.AddedWithP2pFilter, favourite.AddedWithVirtualFilter);

            Assert.True(_statuses.TryTake(out _, TimeSpan.FromSeconds(5)));
            Assert.True(_statuses.TryTake(out var connected, TimeSpan.FromSeconds(5)));
            Assert.Equal((CurrentStatus.Connected, "203.0.113.42"), (connected.CurrentStatus, connected.Ip));
        }
    }
}
