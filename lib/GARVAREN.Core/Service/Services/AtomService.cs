/*
 * Puts the app's VPN operations over a single SDK VpnManager. Initialize, RegisterEvents and
 * SetCredentials come first; RegisterEvents should run once, since every call subscribes the
 * handlers again. Location lists are built from the SDK inventory by grouping servers by city or
 * country. The connect methods wrap the caller's choices in an AppRequest, and the private Connect
 * adds the settings held in the static AtomModel. OnStateChanged reads the AppRequest back from
 * the SDK's connection, updates AtomModel's flags, and raises StatusChanged and then
 * DisconnectedOccured, which the rest of the app reads as shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AtomSdk;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    /// <summary>
    /// IAtomService over the VPN SDK: maps its inventory to the app's models, hands its events on as StatusModel and
    /// AfterConnectionModel, and keeps AtomModel's connection flags true to the state.
    /// </summary>
    public class AtomService : IAtomService
    {
        /// <summary>
        /// Inventory, Connection and State are all read from this one manager; the service keeps no
        /// connection state of its own.
        /// </summary>
        private readonly VpnManager _vpn = new VpnManager();

        public event Action<InitializingStatusModel> InitializingStatusChanged;

        public event Action<StatusModel> StatusChanged;

        public event Action<StatusModel> PacketTransmitOccured;

        public event Action<AfterConnectionModel> DisconnectedOccured;

        public Task Initialize(string secretKey, string appName)
        {
            return Task.Run(() =>
            {
                // The result goes into AtomModel before the event is raised, so handlers can read
                // either. Both run on a thread-pool thread.
                AtomModel.ISSDKInitialized = _vpn.Initialize(secretKey, appName);
                InitializingStatusChanged?.Invoke(new InitializingStatusModel { IsInitializingSuccess = AtomModel.ISSDKInitialized });
            });
        }

        public void RegisterEvents()
        {
            _vpn.StateChanged += OnStateChanged;
            _vpn.PacketsTransmitted += OnPacketsTransmitted;
            // A connection that passes no traffic is reported as Connected with IsUTBOccured set
            // and no location; ReconnectAfterUTB redials it.
            _vpn.UnableToBrowse += (sender, e) => StatusChanged?.Invoke(new StatusModel { CurrentStatus = CurrentStatus.Connected, StatusString = e.State.ToString(), IsUTBOccured = true });
        }

        public void SetCredentials()
        {
            _vpn.SetCredentials(AtomModel.Username, AtomModel.Password);
        }

        #region Locations

        public Task<List<ProtocolModel>> GetProtocols()
        {
            // Nothing here is asynchronous; the list is built at once and wrapped in a finished
            // task.
            return Task.FromResult(_vpn.Inventory.Protocols.Select(p => new ProtocolModel { Name = p.Name, ProtocolSlug = p.Slug }).ToList());
        }

        public Task<List<CountryModel>> GetCountriesWithPingByProtocol(string protocol = null)
        {
            return Task.Run(() => GetAtomCountriesByProtocolSync(protocol));
        }

        public List<CountryModel> GetAtomCountriesByProtocolSync(string protocol)
        {
            var inventory = _vpn.Inventory;
            // Each server is grouped under its city's country, so servers in two cities of one
            // country make one entry. Entries are ordered by Rank, lowest first.
            return ServersFor(protocol).GroupBy(s => inventory.CountryOf(inventory.CityOf(s)))
                .Select(g => ToCountry(g.Key, g)).OrderBy(c => c.Rank).ToList();
        }

        public Task<List<CityModel>> GetCities()
        {
            // Unlike GetCitiesByProtocol, this takes every server whatever its protocol.
            return Task.Run(() => ToCities(_vpn.Inventory.Servers));
        }

        public Task<List<CityModel>> GetCitiesByProtocol(string protocol = null)
        {
            return Task.Run(() => GetCitiesByProtocolSync(protocol));
        }

        public List<CityModel> GetCitiesByProtocolSync(string protocol)
        {
            return ToCities(ServersFor(protocol));
        }

        public Task<LocationModel> GetFastestLocationByProtocol(string protocol)
        {
            return Task.Run(() =>
            {
                // A request with only a protocol lets the SDK pick the location; the out value is
                // discarded, and no match gives null.
                var connection = _vpn.Resolve(new ConnectionRequest { Protocol = protocol }, out _);
                return connection == null ? null : ToLocation(connection);
            });
        }

        /// <summary>
        /// Latency of the account's dedicated IP (AtomModel.Profile), 0 when the SDK doesn't know it.
        /// </summary>
        public int GetPingForDedicatedIP()
        {
            var ip = AtomModel.Profile?.body?.DedicatedIpDetail?.ip;
            // With no profile or dedicated IP, or no inventory entry for that IP, the latency is
            // 0.
            return _vpn.Inventory.DedicatedIps.FirstOrDefault(s => s.Ip == ip)?.Latency ?? 0;
        }

        public LocationModel GetConnectedLocation()
        {
            var connection = _vpn.Connection;
            // A connection that is still Connecting gives null; only Connected and Paused count.
            return connection != null && (_vpn.State == VpnState.Connected || _vpn.State == VpnState.Paused) ? ToLocation(connection) : null;
        }

        /// <summary>
        /// The inventory's servers for a protocol name or slug; empty means AtomModel.protoselection, "automatic" means any.
        /// </summary>
        private List<Server> ServersFor(string protocol)
        {
            // Example: an empty protocol with protoselection "automatic" takes the branch below
            // and returns every server.
            protocol = string.IsNullOrEmpty(protocol) ? AtomModel.protoselection : protocol;
            if (string.IsNullOrEmpty(protocol) || protocol.Equals("automatic", StringComparison.OrdinalIgnoreCase))
            {
                return _vpn.Inventory.Servers;
            }

            var found = _vpn.Inventory.FindProtocol(protocol);
            // An unknown protocol leaves found null, so the result is an empty list, not every
            // server. The match is made by slug, whichever form the caller gave.
            return _vpn.Inventory.Servers.Where(s => found != null && s.Serves(found.Slug)).ToList();
        }

        private List<CityModel> ToCities(IEnumerable<Server> servers)
        {
            // Cities are grouped from the given servers and sorted by name.
            return servers.GroupBy(s => _vpn.Inventory.CityOf(s)).Select(g => ToCity(g.Key, g)).OrderBy(c => c.Name).ToList();
        }

        private static CountryModel ToCountry(Country country, IEnumerable<Server> servers)
        {
            return WithServers(new CountryModel { Name = country.Name, CountrySlug = country.Slug, Flag = country.Flag, Rank = country.Rank }, servers);
        }

        private CityModel ToCity(City city, IEnumerable<Server> servers)
        {
            // The flag comes from the city's country, found through the inventory.
            return WithServers(new CityModel { Name = city.Name, CountrySlug = city.Country, Flag = _vpn.Inventory.CountryOf(city).Flag }, servers);
        }

        private static T WithServers<T>(T location, IEnumerable<Server> servers) where T : LocationsBaseModel
        {
            // The lowest latency of the group wins: servers at 40, 25 and 90 give 25. Groups from
            // GroupBy are never empty, and ToLocation passes one server, so Min always has a
            // value. Each feature flag is true when any server in the group has it.
            location.Latency = servers.Min(s => s.Latency);
            location.IsP2P = servers.Any(s => s.P2P);
            location.IsObfuscatedServer = servers.Any(s => s.Obfuscated);
            location.IsQrServer = servers.Any(s => s.QuantumResistant);
            location.IsTorServer = servers.Any(s => s.Tor);
            location.IsVirtual = servers.Any(s => s.Virtual);
            return location;
        }

        /// <summary>
        /// City and Country are built from the one connected server, so their latency and flags are
        /// that server's alone.
        /// </summary>
        private LocationModel ToLocation(Connection connection)
        {
            return new LocationModel
            {
                Name = connection.Country.Name,
                CountrySlug = connection.Country.Slug,
                Flag = connection.Country.Flag,
                Latency = connection.Server.Latency,
                Ip = connection.Server.Ip,
                NasIdentifier = connection.Server.Host,
                City = ToCity(connection.City, new[] { connection.Server }),
                Country = ToCountry(connection.Country, new[] { connection.Server })
            };
        }

        #endregion

        #region Connect

        public void QuickConnect(string protocol, bool useFallback, bool allowLocalNetwork)
        {
            // A quick connect carries no location and no server filter; the SDK chooses.
            Connect(new AppRequest { ConnectionType = ConnectingFrom.Quickconnect }, protocol, useFallback, allowLocalNetwork);
        }

        public Task ConnectCountry(string country, string protocol, bool useFallback, ConnectingFrom connectingFrom, bool allowLocalNetwork,
            string nasIdentifier = "", bool gotThumbsUp = false, bool gotThumbsDown = false, bool isChangeServer = false,
            bool? obfuscated = null, bool? tor = null, bool? quantumResistant = null, bool? p2p = null, bool? virtualServer = null)
        {
            // Null filter options become false in the request.
            var request = Request(connectingFrom, nasIdentifier, gotThumbsUp, gotThumbsDown, isChangeServer, obfuscated, tor, quantumResistant, p2p, virtualServer);
            // A null country is sent as an empty string.
            request.Country = country ?? string.Empty;
            Connect(request, protocol, useFallback, allowLocalNetwork);
            // The task is already complete because the dial starts synchronously; its outcome
            // arrives through StatusChanged.
            return Task.CompletedTask;
        }

        public Task ConnectCity(string city, string protocol, bool useFallback, bool allowLocalNetwork,
            string nasIdentifier = "", bool gotThumbsUp = false, bool gotThumbsDown = false, bool isChangeServer = false,
            bool? obfuscated = null, bool? tor = null, bool? quantumResistant = null, bool? p2p = null, bool? virtualServer = null)
        {
            // The connection type is fixed to City here; only ConnectCountry takes it from the
            // caller.
            var request = Request(ConnectingFrom.City, nasIdentifier, gotThumbsUp, gotThumbsDown, isChangeServer, obfuscated, tor, quantumResistant, p2p, virtualServer);
            request.City = city ?? string.Empty;
            Connect(request, protocol, useFallback, allowLocalNetwork);
            return Task.CompletedTask;
        }

        public Task ConnectDedicatedIP(string host, string protocol, bool allowLocalNetwork)
        {
            // Dedicated connections never use fallback, and the non-null DedicatedHost is what
            // makes Remember skip saving the location.
            Connect(new AppRequest { DedicatedHost = host ?? string.Empty, ConnectionType = ConnectingFrom.Dedicated }, protocol, false, allowLocalNetwork);
            return Task.CompletedTask;
        }

        public void Disconnect(bool isFinal = true)
        {
            // When nothing is connected the flag stays as it is, since no Disconnected event may
            // follow to reset it.
            if (_vpn.State != VpnState.Disconnected)
            {
                // isFinal false sets the flag, which tells the app a new connection follows;
                // OnStateChanged clears it once Disconnected has been handled.
                AtomModel.IsDisconnecting = !isFinal;
            }

            // The SDK is asked to disconnect even when it is already disconnected.
            _vpn.Disconnect();
        }

        public void Cancel()
        {
            _vpn.Cancel();
        }

        public void Pause()
        {
            _vpn.Pause();
        }

        public void Resume()
        {
            _vpn.Resume();
        }

        public void DisableIKS()
        {
            _vpn.ReleaseKillSwitch();
            // The flag is cleared after the SDK has released the block.
            AtomModel.IsIksEnableAtAtom = false;
        }

        public void RedialFromIKS()
        {
            // Both redial methods make the same SDK call.
            _vpn.Redial();
        }

        public void ReconnectAfterUTB()
        {
            _vpn.Redial();
        }

        private static AppRequest Request(ConnectingFrom kind, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown, bool isChangeServer,
            bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer)
        {
            return new AppRequest
            {
                ConnectionType = kind,
                PreferredHost = nasIdentifier,
                GotThumbsUp = gotThumbsUp,
                GotThumbsDown = gotThumbsDown,
                IsChangeServer = isChangeServer,
                Filter = new ServerFilter
                {
                    Obfuscated = obfuscated == true,
                    Tor = tor == true,
                    QuantumResistant = quantumResistant == true,
                    P2P = p2p == true,
                    Virtual = virtualServer == true
                }
            };
        }

        private void Connect(AppRequest request, string protocol, bool useFallback, bool allowLocalNetwork)
        {
            request.Protocol = protocol;
            request.UseFallback = useFallback;
            request.AllowLocalNetwork = allowLocalNetwork;
            // The kill switch is read from the app setting at dial time; OnStateChanged copies it
            // back into IsIksEnableAtAtom while connecting.
            request.KillSwitch = AtomModel.IsIksEnable;
            // Split tunnelling sends the chosen apps' paths only when it is on and a list exists;
            // otherwise the list is empty.
            request.ExcludedApplications = AtomModel.IsSplitEnable && AtomModel.SelectedAppsForSplit != null
                ? AtomModel.SelectedAppsForSplit.Select(a => a.Path).ToList() : new List<string>();
            // On "change server" the current server's host is excluded so another one is picked;
            // with no connection nothing is excluded.
            request.ExcludedHost = request.IsChangeServer ? _vpn.Connection?.Server.Host : null;

            // a connect over a live connection ends it first (unless the caller already did), so its location is handed on
            if ((_vpn.State == VpnState.Connected || _vpn.State == VpnState.Paused) && !AtomModel.IsDisconnecting)
            {
                // The flag this sets stops the "disconnected" notification for the connection
                // being replaced.
                Disconnect(false);
            }

            // The dial starts straight after the disconnect request, without waiting for the
            // Disconnected event.
            _vpn.Connect(request);
        }

        #endregion

        #region SDK events

        private void OnStateChanged(object sender, VpnStateChangedEventArgs e)
        {
            var connection = e.Connection;
            // Only connections dialed through this service carry an AppRequest; for others it is
            // null and Remember and DisconnectedOccured are skipped.
            var request = connection?.Request as AppRequest;
            switch (e.State)
            {
                case VpnState.Disconnecting:
                    AtomModel.IsConnected = false;
                    // Disconnecting returns early, so no StatusChanged is raised for it and
                    // IsDisconnecting is left alone.
                    return;
                case VpnState.Connecting:
                    AtomModel.IsConnecting = true;
                    AtomModel.IsConnected = false;
                    AtomModel.ShowCancelButton = true;
                    if (connection != null)
                    {
                        // The protocol is taken from the connection the SDK is making, not from
                        // the caller's request.
                        AtomModel.DialedProtocol = connection.Protocol.Slug;
                        AtomModel.DialedProtocolForConnectionDetails = connection.Protocol.Slug;
                        AtomModel.SelectedProtocol = connection.Protocol.Slug;
                        AtomModel.IsObfuscatedServer = connection.Server.Obfuscated;
                        AtomModel.IsQuantumResistantServer = connection.Server.QuantumResistant;
                        AtomModel.IsIksEnableAtAtom = connection.Request.KillSwitch;
                    }
                    break;
                case VpnState.Connected:
                    AtomModel.IsConnecting = false;
                    AtomModel.IsConnected = true;
                    AtomModel.ShowCancelButton = false;
                    if (request != null)
                    {
                        Remember(connection, request);
                    }
                    break;
                case VpnState.Disconnected:
                    AtomModel.IsConnecting = false;
                    AtomModel.IsConnected = false;
                    AtomModel.ShowCancelButton = false;
                    // A kill switch still engaged after the disconnect keeps IsIksEnableAtAtom
                    // true until DisableIKS clears it.
                    AtomModel.IsIksEnableAtAtom = e.KillSwitchEngaged;
                    break;
            }

            // Connecting and Disconnected map to themselves, and every other state becomes
            // Connected; Paused also sets IsPaused. ErrorCode is 0 when there is no error.
            var status = new StatusModel
            {
                CurrentStatus = e.State == VpnState.Connecting ? CurrentStatus.Connecting
                    : e.State == VpnState.Disconnected ? CurrentStatus.Disconnected : CurrentStatus.Connected,
                StatusString = e.State.ToString(),
                IsPaused = e.State == VpnState.Paused,
                ErrorOccured = e.Error != null,
                ErrorCode = (int?)e.Error?.Code ?? 0,
                IsIksEnable = e.KillSwitchEngaged && e.State == VpnState.Disconnected,
                MixPanelPropertiesDictionary = e.Error == null ? null
                    : new Dictionary<string, object> { ["error_code"] = (int)e.Error.Code, ["error_message"] = e.Error.Message }
            };
            // A Disconnected status carries no location.
            if (connection != null && e.State != VpnState.Disconnected)
            {
                status.Country = connection.Country.Name;
                status.City = connection.City.Name;
                status.Flag = connection.Country.Flag;
                status.Ip = connection.Server.Ip;
                status.ServeIP = connection.Server.Ip;
            }

            StatusChanged?.Invoke(status);

            // Raised only when the connection had been established (ConnectedAt after MinValue),
            // so a dial that never connected gives none; it always comes after StatusChanged.
            if (e.State == VpnState.Disconnected && connection?.ConnectedAt > DateTime.MinValue && request != null)
            {
                DisconnectedOccured?.Invoke(new AfterConnectionModel
                {
                    ConnectionType = request.ConnectionType,
                    CountryName = connection.Country.Name,
                    City = connection.City.Name,
                    NasIdentifier = connection.Server.Host,
                    GotThumbsUp = request.GotThumbsUp,
                    GotThumbsDown = request.GotThumbsDown
                });
            }

            if (e.State == VpnState.Disconnected)
            {
                // Cleared last, so handlers of both events still see a switch of servers as such.
                AtomModel.IsDisconnecting = false;
            }
        }

        /// <summary>
        /// What the app reads after a connection is made: its location and the preference "change server" dials again.
        /// A quick connect to the recommended city counts as its country, as Home shows it (AtomModel.connectingFrom).
        /// </summary>
        private static void Remember(Connection connection, AppRequest request)
        {
            // Example: with AtomModel.connectingFrom Quickconnect and a City request, kind becomes
            // Quickconnect, isCity is false, and the country name is saved.
            var kind = AtomModel.connectingFrom == ConnectingFrom.Quickconnect ? ConnectingFrom.Quickconnect : request.ConnectionType;
            var isCity = kind == ConnectingFrom.City;
            AtomModel.AfterConnectionLocation = isCity ? connection.City.Name : connection.Country.Name;
            // Country, city and quick-connect requests leave DedicatedHost unset, so only
            // dedicated connections skip this block.
            if (request.DedicatedHost == null)
            {
                AtomModel.LastConnectedCityName = isCity ? connection.City.Name : null;
                AtomModel.LastConnectedCountryName = isCity ? null : connection.Country.Name;
                // A new list for each fresh connection; "change server" appends to it, so the list
                // holds every location tried since.
                if (!request.IsChangeServer || AtomModel.UserPreferenceServers == null)
                {
                    AtomModel.UserPreferenceServers = new List<ServerPreference>();
                }

                AtomModel.UserPreferenceServers.Add(new ServerPreference
                {
                    LocationSlug = isCity ? connection.City.Slug : connection.Country.Slug,
                    SelectedProtocol = request.Protocol,
                    ConnectingFrom = kind
                });
            }
        }

        private void OnPacketsTransmitted(object sender, PacketsTransmittedEventArgs e)
        {
            // Each transmit event is reported as a Connected status carrying the two byte counts.
            var status = new StatusModel { CurrentStatus = CurrentStatus.Connected, StatusString = VpnState.Connected.ToString() };
            status.BytesSent = Scale(e.BytesSent, out var unitSent);
            status.MeasureUnitSent = unitSent;
            status.BytesRecieved = Scale(e.BytesReceived, out var unitReceived);
            status.MeasureUnitRcv = unitReceived;
            PacketTransmitOccured?.Invoke(status);
        }

        /// <summary>
        /// Bytes in KB, MB or GB, whichever keeps the number under 1024.
        /// </summary>
        private static double Scale(long bytes, out string unit)
        {
            // Example: 5,242,880 bytes is 5120 KB, then 5 MB. Below 1024 bytes the result is a
            // fraction of a KB (512 bytes gives 0.5 KB), and GB is the top unit, so 2 TB shows as
            // 2048 GB. The value is rounded to two decimals.
            var units = new[] { "KB", "MB", "GB" };
            var value = bytes / 1024d;
            var index = 0;
            while (value >= 1024 && index < units.Length - 1)
            {
                value /= 1024;
                index++;
            }

            unit = units[index];
            return Math.Round(value, 2);
        }

        /// <summary>
        /// An SDK request with what the app needs back when the connection ends.
        /// </summary>
        private class AppRequest : ConnectionRequest
        {
            /// <summary>
            /// These fields travel through the SDK as connection.Request and are read back in
            /// OnStateChanged.
            /// </summary>
            public ConnectingFrom ConnectionType { get; set; }

            public bool GotThumbsUp { get; set; }

            public bool GotThumbsDown { get; set; }

            public bool IsChangeServer { get; set; }
        }

        #endregion
    }
}
