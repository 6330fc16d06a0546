/*
 * Drives AtomService end to end with the calls the view models make, then checks the events it
 * raises. Status changes, disconnect records and traffic reports are collected in three blocking
 * queues and read back in the order they arrived. The constructor resets the static AtomModel
 * settings the service reads, subscribes the queues, then registers events, initializes and sets
 * credentials, in that order. Next waits a bounded time for one status and fails the test if none
 * comes, so a missing event fails instead of hanging. Dispose disconnects any connection a test
 * leaves live.
 */
using System.Collections.Concurrent;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Services;
using Xunit;

namespace GARVAREN.Tests
{
    /// <summary>
    /// The VPN engine through AtomService, called as the view models call it, over the VPN SDK stand-in's inventory.
    /// </summary>
    public class AtomServiceTests : IDisposable
    {
        /// <summary>
        /// The longest time Next and the TryTake checks wait for an event; every event a test
        /// expects must arrive within it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private readonly AtomService _atom = new AtomService();
        /// <summary>
        /// BlockingCollection can be added to from whatever thread raises the event, and the test
        /// thread takes items out in arrival order.
        /// </summary>
        private readonly BlockingCollection<StatusModel> _statuses = new BlockingCollection<StatusModel>();
        private readonly BlockingCollection<AfterConnectionModel> _disconnects = new BlockingCollection<AfterConnectionModel>();
        private readonly BlockingCollection<StatusModel> _packets = new BlockingCollection<StatusModel>();

        /// <summary>
        /// As AuthenticationViewModel and ConnectionStatusViewModel set the service up.
        /// </summary>
        public AtomServiceTests()
        {
            // AtomModel is static, so these settings are reset for each test instead of carrying
            // over from the one before; Profile and connectingFrom are not reset here, and the
            // tests that set them restore or overwrite them themselves.
            AtomModel.IsIksEnable = false;
            AtomModel.protoselection = null;
            AtomModel.Username = "vpn-user";
            AtomModel.Password = "vpn-password";
            // The queues are subscribed before RegisterEvents and Initialize, so any event raised
            // during setup is already captured.
            _atom.StatusChanged += _statuses.Add;
            _atom.DisconnectedOccured += _disconnects.Add;
            _atom.PacketTransmitOccured += _packets.Add;
            _atom.RegisterEvents();
            // Wait blocks because a constructor cannot await; SetCredentials comes after
            // Initialize and after Username and Password are set above.
            _atom.Initialize("YOUR_PARTNER_SDK_HASH", "GARVAREN_VPN").Wait();
            _atom.SetCredentials();
        }

        public void Dispose()
        {
            // A non-null connected location counts as a live connection; the loop drains statuses
            // until Disconnected, and if none comes Next's assertion throws, so the loop cannot
            // spin forever.
            if (_atom.GetConnectedLocation() != null)
            {
                _atom.Disconnect();
                while (Next().CurrentStatus != CurrentStatus.Disconnected)
                {
                }
            }
        }

        private StatusModel Next()
        {
            // TryTake gives false once Wait runs out, and the assertion then fails the test with
            // this message.
            Assert.True(_statuses.TryTake(out var status, Wait), "no status change came");
            return status;
        }

        private StatusModel Connected()
        {
            // Takes exactly two statuses, so any earlier status, such as a Disconnected, must
            // already have been taken or this check fails.
            Assert.Equal(CurrentStatus.Connecting, Next().CurrentStatus);
            var connected = Next();
            Assert.Equal(CurrentStatus.Connected, connected.CurrentStatus);
            return connected;
        }

        #region Connect, disconnect, cancel

        [Fact]
        public async Task ConnectCountry_GoesConnectingThenConnected_ToItsFastestServer_AndCountsTraffic()
        {
            // The awaited call returns before the statuses are read, and they are then taken from
            // the queue in order. Germany is expected to go to Frankfurt at 203.0.113.61.
            await _atom.ConnectCountry("de", "IKEv2", false, ConnectingFrom.Country, false);

            // StatusString is what ConnectionStatusViewModel.StatusHandling shows (Resources.ConnectionStatusConnecting ...)
            var connecting = Next();
            Assert.Equal((CurrentStatus.Connecting, "Connecting", "Germany"), (connecting.CurrentStatus, connecting.StatusString, connecting.Country));
            var connected = Next();
            Assert.Equal((CurrentStatus.Connected, "Connected", "Germany", "Frankfurt", "203.0.113.61"),
                (connected.CurrentStatus, connected.StatusString, connected.Country, connected.City, connected.Ip));
            Assert.True(AtomModel.IsConnected && !AtomModel.IsConnecting);
            Assert.Equal("Frankfurt", _atom.GetConnectedLocation().City.Name);
            // At least one traffic report with both counters above zero must arrive within Wait.
            Assert.True(_packets.TryTake(out var packets, Wait));
            Assert.True(packets.BytesRecieved > 0 && packets.BytesSent > 0);
        }

        [Fact]
        public async Task ConnectCity_WithTheProtocolAskedFor_ThenDisconnect_HandsOnTheLocation()
        {
            await _atom.ConnectCity("London", "UDP", false, false, "", true);
            Assert.Equal("London", Connected().City);
            // The protocol asked for as "UDP" is expected back in lower case.
            Assert.Equal("udp", AtomModel.DialedProtocolForConnectionDetails);

            // The Disconnected status is expected first, then one disconnect record that carries
            // the City connection type and the London server's identifier.
            _atom.Disconnect(true);

            var disconnected = Next();
            Assert.Equal((CurrentStatus.Disconnected, "Disconnected"), (disconnected.CurrentStatus, disconnected.StatusString));
            Assert.True(_disconnects.TryTake(out var after, Wait));
            Assert.Equal((ConnectingFrom.City, "London", "United Kingdom", "gb-lon-01.provider.example", true),
                (after.ConnectionType, after.City, after.CountryName, after.NasIdentifier, after.GotThumbsUp));
            Assert.True(AtomModel.IsDisconnected);
        }

        [Fact]
        public async Task Cancel_WhileConnecting_EndsDisconnected_AndNeverConnects()
        {
            await _atom.ConnectCountry("jp", "IKEv2", false, ConnectingFrom.Country, false);
            // Cancel comes straight after the connect call returns, so it lands while still
            // Connecting.
            _atom.Cancel();

            Assert.Equal(CurrentStatus.Connecting, Next().CurrentStatus);
            Assert.Equal(CurrentStatus.Disconnected, Next().CurrentStatus);
            // A shorter wait is used because the check proves an absence, which always costs the
            // full timeout.
            Assert.False(_disconnects.TryTake(out _, TimeSpan.FromSeconds(1)), "a connection never made went to the recent locations");
            Assert.True(AtomModel.IsDisconnected);
        }

        [Fact]
        public async Task PauseAndResume_PauseTheConnection_ThenDialItAgain()
        {
            await _atom.ConnectCountry("se", "IKEv2", false, ConnectingFrom.Country, false);
            Connected();

            // Pausing raises one status with IsPaused set; resuming goes through Connecting and
            // Connected again, to the same city with IsPaused false.
            _atom.Pause();
            Assert.True(Next().IsPaused);

            _atom.Resume();
            var resumed = Connected();
            Assert.Equal(("Stockholm", false), (resumed.City, resumed.IsPaused));
        }

        [Fact]
        public async Task ConnectFromHome_CountsAsTheRecommendedCountry_AndChangeServerStaysThere()
        {
            // as QuickConnectViewModel.Connect: the recommended location's city, connecting from Quickconnect
            AtomModel.connectingFrom = ConnectingFrom.Quickconnect;
            // A null protocol falls back to AtomModel.protoselection, which the constructor set to
            // null.
            var recommended = await _atom.GetFastestLocationByProtocol(null);
            await _atom.ConnectCity(recommended.City.Name, "Automatic", false, false, "");
            Connected();
            Assert.Equal("Germany", AtomModel.AfterConnectionLocation);

            // as QuickConnectViewModel.OnChangeServerClick
            var server = AtomModel.UserPreferenceServers.LastOrDefault();
            // The last server in UserPreferenceServers is the one just connected. The task is
            // discarded rather than awaited, and the test follows it through the statuses:
            // Disconnected, then a different server in the same country, Berlin.
            _ = _atom.ConnectCountry(server.LocationSlug, server.SelectedProtocol, false, AtomModel.connectingFrom, false, "", false, false, true, false, null, false, false);

            Assert.Equal(CurrentStatus.Disconnected, Next().CurrentStatus);
            var second = Connected();
            Assert.Equal(("Germany", "Berlin"), (second.Country, second.City));
        }

        [Fact]
        public async Task ConnectOverALiveConnection_HandsTheOldLocationOnAsDisconnected()
        {
            await _atom.ConnectCountry("de", "IKEv2", false, ConnectingFrom.Country, false);
            Connected();

            // as CountriesConnectViewModel.ConnectCountry while connected, after Common.ShouldStartCOC
            await _atom.ConnectCountry("se", "IKEv2", false, ConnectingFrom.Country, false);

            // Connecting over a live connection first drops it, so a Disconnected status and a
            // disconnect record for Germany come before the new Connected.
            Assert.Equal(CurrentStatus.Disconnected, Next().CurrentStatus);
            Assert.True(_disconnects.TryTake(out var old, Wait), "the old location never reached the recent locations");
            Assert.Equal((ConnectingFrom.Country, "Germany"), (old.ConnectionType, old.CountryName));
            Assert.Equal("Stockholm", Connected().City);
        }

        [Fact]
        public async Task ConnectWhileConnected_DisconnectsNotFinally_ThenQuickConnects()
        {
            await _atom.ConnectCity("London", "UDP", false, false);
            Connected();
            var disconnectingAtStatus = new BlockingCollection<bool>();
            // Added after Connected, so it sees only later statuses; it records IsDisconnecting at
            // the moment each one is raised.
            _atom.StatusChanged += s => disconnectingAtStatus.Add(AtomModel.IsDisconnecting);

            // as QuickConnectViewModel.Connect while connected, without a recommended location
            _atom.Disconnect(false);
            // QuickConnect starts without waiting for the disconnect, so both calls overlap.
            _atom.QuickConnect("Automatic", false, false);

            Assert.Equal(CurrentStatus.Disconnected, Next().CurrentStatus);
            // The Disconnected status must be raised while IsDisconnecting is still true;
            // IsDisconnecting must be false once connected to Frankfurt.
            Assert.True(disconnectingAtStatus.TryTake(out var disconnecting, Wait) && disconnecting, "the status panel would notify a final disconnect");
            Assert.Equal("Frankfurt", Connected().City);
            Assert.False(AtomModel.IsDisconnecting);
        }

        #endregion

        #region Locations and server types

        /// <summary>
        /// The lists CountriesConnectViewModel shows and filters, and Home's recommended location: the locations, pings and
        /// server-type flags of the protocol's servers; without a protocol, those of AtomModel.protoselection.
        /// </summary>
        [Fact]
        public async Task LocationsPingsAndServerTypes_FollowTheProtocol()
        {
            var udp = await _atom.GetCountriesWithPingByProtocol("UDP");
            var wireGuard = _atom.GetAtomCountriesByProtocolSync("WireGuard");
            Assert.DoesNotContain(udp, c => c.Name == "Japan");
            // The same location reports a different ping per protocol: Germany 18 under UDP and 26
            // under WireGuard, and the United States is virtual only under UDP.
            Assert.Equal((18, 26), (udp.Single(c => c.Name == "Germany").Latency, wireGuard.Single(c => c.Name == "Germany").Latency));
            Assert.Equal((true, false), (udp.Single(c => c.Name == "United States").IsVirtual, wireGuard.Single(c => c.Name == "United States").IsVirtual));
            // The lower-case protocol name is accepted here.
            Assert.Equal("Amsterdam", (await _atom.GetFastestLocationByProtocol("wireguard")).City.Name);

            // With protoselection set, the call without an argument lists only WireGuard cities,
            // which lack Frankfurt, while GetCities still lists every city.
            AtomModel.protoselection = "WireGuard";
            Assert.DoesNotContain("Frankfurt", (await _atom.GetCitiesByProtocol()).Select(c => c.Name));
            Assert.Contains("Frankfurt", (await _atom.GetCities()).Select(c => c.Name));
        }

        [Fact]
        public async Task ServerTypeFilter_NarrowsTheServerPicked()
        {
            // With the last argument true, the United States connection is expected at Chicago.
            await _atom.ConnectCountry("us", "IKEv2", false, ConnectingFrom.Country, false, "", false, false, false, null, null, null, true);

            Assert.Equal("Chicago", Connected().City);
        }

        [Fact]
        public async Task ConnectDedicatedIP_ConnectsToTheAccountsDedicatedServer()
        {
            // The ping is read from the profile's dedicated IP, so Profile is set only for this
            // call and cleared straight after, so that no later test sees it.
            AtomModel.Profile = new LoginReply { body = new Body { DedicatedIpDetail = new DedicatedIpDetail { ip = "203.0.113.23" } } };
            Assert.Equal(19, _atom.GetPingForDedicatedIP());
            AtomModel.Profile = null;

            await _atom.ConnectDedicatedIP("de-dedicated-1.provider.example", "ikev2", false);

            Assert.Equal("203.0.113.23", Connected().Ip);
        }

        #endregion

        #region Errors and kill switch

        [Fact]
        public async Task AProtocolTheLocationLacks_FailsAndTheKillSwitchBlocks_UnlessFallbackIsOn()
        {
            // With IsIksEnable on, IKEv2 in the Netherlands is expected to fail with error code
            // 5006. The kill switch stays on while disconnected until DisableIKS clears it.
            AtomModel.IsIksEnable = true;
            await _atom.ConnectCountry("nl", "IKEv2", false, ConnectingFrom.Country, false);

            Assert.Equal(CurrentStatus.Connecting, Next().CurrentStatus);
            var failed = Next();
            Assert.Equal((CurrentStatus.Disconnected, true, 5006, true), (failed.CurrentStatus, failed.ErrorOccured, failed.ErrorCode, failed.IsIksEnable));
            Assert.True(AtomModel.IsIksEnableAtAtom && !AtomModel.IsConnected);
            _atom.DisableIKS();
            Assert.False(AtomModel.IsIksEnableAtAtom);

            // With the third argument true, the same request is expected to connect over WireGuard
            // instead.
            await _atom.ConnectCountry("nl", "IKEv2", true, ConnectingFrom.Country, false);
            Assert.Equal("Amsterdam", Connected().City);
            Assert.Equal("wireguard", AtomModel.DialedProtocol);
        }

        [Fact]
        public async Task UnableToBrowse_FollowsConnected_AndReconnectDialsAgain()
        {
            await _atom.ConnectCountry("br", "UDP", false, ConnectingFrom.Country, false);
            Assert.Equal("Sao Paulo", Connected().City);
            // One more status follows Connected and flags unable-to-browse; ReconnectAfterUTB then
            // goes through Connecting and Connected again to the same city.
            Assert.True(Next().IsUTBOccured);

            // the unable-to-browse dialog's "Reconnect"
            _atom.ReconnectAfterUTB();

            Assert.Equal("Sao Paulo", Connected().City);
        }

        #endregion
    }
}
