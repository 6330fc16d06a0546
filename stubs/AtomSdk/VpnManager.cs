// Stand-in for the VPN SDK (Atom SDK): picks a server from the inventory and simulates the tunnel's states and traffic. No network adapter is touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AtomSdk
{
    public enum VpnState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Paused
    }

    public enum VpnErrorCode
    {
        NotInitialized = 5001,
        CredentialsMissing = 5002,
        UnknownProtocol = 5003,
        UnknownLocation = 5004,
        NoServerMatchesFilters = 5005,
        ProtocolNotServed = 5006
    }

    public class VpnError
    {
        public VpnError(VpnErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public VpnErrorCode Code { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Server types a connection must have; a type left false is not asked for.
    /// </summary>
    public class ServerFilter
    {
        public bool P2P { get; set; }

        public bool Obfuscated { get; set; }

        public bool QuantumResistant { get; set; }

        public bool Tor { get; set; }

        public bool Virtual { get; set; }

        public bool Matches(Server server)
        {
            return (!P2P || server.P2P) && (!Obfuscated || server.Obfuscated) && (!QuantumResistant || server.QuantumResistant)
                && (!Tor || server.Tor) && (!Virtual || server.Virtual);
        }
    }

    /// <summary>
    /// What to connect to: a dedicated IP host, else a city, else a country (slug or name), else anywhere.
    /// Protocol empty or "Automatic" lets the SDK choose.
    /// </summary>
    public class ConnectionRequest
    {
        public string Country { get; set; }

        public string City { get; set; }

        public string DedicatedHost { get; set; }

        public string Protocol { get; set; }

        public bool UseFallback { get; set; }

        public bool AllowLocalNetwork { get; set; }

        public bool KillSwitch { get; set; }

        /// <summary>
        /// Split tunnelling: the programs (paths) whose traffic goes around the tunnel; empty when split tunnelling is off.
        /// </summary>
        public List<string> ExcludedApplications { get; set; } = new List<string>();

        public ServerFilter Filter { get; set; } = new ServerFilter();

        public string PreferredHost { get; set; }

        public string ExcludedHost { get; set; }
    }

    public class Connection
    {
        public Server Server { get; set; }

        public Protocol Protocol { get; set; }

        public City City { get; set; }

        public Country Country { get; set; }

        public ConnectionRequest Request { get; set; }

        public DateTime ConnectedAt { get; set; }
    }

    public class VpnStateChangedEventArgs : EventArgs
    {
        public VpnState State { get; set; }

        public Connection Connection { get; set; }

        public VpnError Error { get; set; }

        public bool KillSwitchEngaged { get; set; }
    }

    public class PacketsTransmittedEventArgs : EventArgs
    {
        public long BytesSent { get; set; }

        public long BytesReceived { get; set; }
    }

    public class VpnManager
    {
        private static readonly TimeSpan PacketInterval = TimeSpan.FromSeconds(1);
        private readonly object _gate = new object();
        private readonly object _raiseGate = new object();
        private readonly Random _random = new Random();
        private Task _tail = Task.CompletedTask;
        private CancellationTokenSource _session = new CancellationTokenSource();
        private bool _dialing;
        private string _username;
        private string _password;
        private ConnectionRequest _lastRequest;
        private bool _initialized;
        private bool _killSwitchEngaged;
        private long _bytesSent;
        private long _bytesReceived;

        public Inventory Inventory { get; } = Inventory.Load();

        public VpnState State { get; private set; }

        public Connection Connection { get; private set; }

        /// <summary>
        /// Raised on the SDK's own thread, in order, never inside the call that caused it.
        /// </summary>
        public event EventHandler<VpnStateChangedEventArgs> StateChanged;

        public event EventHandler<PacketsTransmittedEventArgs> PacketsTransmitted;

        /// <summary>
        /// Raised after Connected when the connection passes no traffic; Redial tries again.
        /// </summary>
        public event EventHandler<VpnStateChangedEventArgs> UnableToBrowse;

        /// <summary>
        /// The partner's secret key and the app's name (the name the VPN profile carries) are both required.
        /// </summary>
        public bool Initialize(string secretKey, string appName)
        {
            _initialized = !string.IsNullOrWhiteSpace(secretKey) && !string.IsNullOrWhiteSpace(appName) && Inventory.Servers.Count > 0;
            return _initialized;
        }

        public void SetCredentials(string username, string password)
        {
            _username = username;
            _password = password;
        }

        public void Connect(ConnectionRequest request)
        {
            lock (_gate)
            {
                _lastRequest = request;
                _dialing = true;
                var token = Renew();
                Enqueue(() => DialAsync(request, null, token));
            }
        }

        /// <summary>
        /// Dials the last request again (after the kill switch stopped a connection).
        /// </summary>
        public void Redial()
        {
            if (_lastRequest != null)
            {
                Connect(_lastRequest);
            }
        }

        /// <summary>
        /// Stops a dial in progress; does nothing when no dial is in progress.
        /// </summary>
        public void Cancel()
        {
            lock (_gate)
            {
                if (!_dialing)
                {
                    return;
                }

                _dialing = false;
                Renew();
                Enqueue(() =>
                {
                    if (State == VpnState.Connecting)
                    {
                        Raise(VpnState.Disconnected, Connection);
                    }

                    return Task.CompletedTask;
                });
            }
        }

        public void Disconnect()
        {
            lock (_gate)
            {
                _dialing = false;
                Renew();
                Enqueue(async () =>
                {
                    if (State == VpnState.Disconnected)
                    {
                        return;
                    }

                    var connection = Connection;
                    Raise(VpnState.Disconnecting, connection);
                    await Task.Delay(connection?.Server.Latency ?? 0);
                    Raise(VpnState.Disconnected, connection);
                });
            }
        }

        public void Pause()
        {
            lock (_gate)
            {
                Enqueue(() =>
                {
                    if (State == VpnState.Connected)
                    {
                        Raise(VpnState.Paused, Connection);
                    }

                    return Task.CompletedTask;
                });
            }
        }

        public void Resume()
        {
            lock (_gate)
            {
                if (State != VpnState.Paused)
                {
                    return;
                }

                _dialing = true;
                var token = Renew();
                var connection = Connection;
                Enqueue(() => DialAsync(connection.Request, connection, token));
            }
        }

        /// <summary>
        /// Lets traffic out again after the kill switch blocked it.
        /// </summary>
        public void ReleaseKillSwitch()
        {
            _killSwitchEngaged = false;
        }

        /// <summary>
        /// The server, protocol and location a request would get (the fastest that fits), or the error why it can't be served.
        /// </summary>
        public Connection Resolve(ConnectionRequest request, out VpnError error)
        {
            error = null;
            var automatic = string.IsNullOrEmpty(request.Protocol) || request.Protocol.Equals("Automatic", StringComparison.OrdinalIgnoreCase);
            var protocol = automatic ? null : Inventory.FindProtocol(request.Protocol);
            if (!automatic && protocol == null)
            {
                error = new VpnError(VpnErrorCode.UnknownProtocol, $"Unknown protocol '{request.Protocol}'.");
                return null;
            }

            IEnumerable<Server> servers;
            string location;
            if (request.DedicatedHost != null)
            {
                location = request.DedicatedHost;
                servers = Inventory.DedicatedIps.Where(s => s.Host.Equals(location, StringComparison.OrdinalIgnoreCase) || s.Ip == location);
            }
            else if (request.City != null)
            {
                var city = Inventory.FindCity(request.City);
                location = city?.Name ?? request.City;
                servers = Inventory.Servers.Where(s => s.City == city?.Slug);
            }
            else if (request.Country != null)
            {
                var country = Inventory.FindCountry(request.Country);
                location = country?.Name ?? request.Country;
                servers = Inventory.Servers.Where(s => Inventory.CityOf(s).Country == country?.Slug);
            }
            else
            {
                location = "any location";
                servers = Inventory.Servers;
            }

            if (!servers.Any())
            {
                error = new VpnError(VpnErrorCode.UnknownLocation, $"Unknown location '{location}'.");
                return null;
            }

            var candidates = servers.Where(s => request.Filter.Matches(s) && s.Host != request.ExcludedHost).ToList();
            if (candidates.Count == 0)
            {
                error = new VpnError(VpnErrorCode.NoServerMatchesFilters, $"No other server in {location} has the server types asked for.");
                return null;
            }

            var serving = automatic ? candidates : candidates.Where(s => s.Serves(protocol.Slug)).ToList();
            if (serving.Count == 0)
            {
                if (!request.UseFallback)
                {
                    error = new VpnError(VpnErrorCode.ProtocolNotServed, $"No server in {location} serves {protocol.Name}.");
                    return null;
                }

                serving = candidates;
            }

            var server = serving.FirstOrDefault(s => s.Host == request.PreferredHost) ?? serving.OrderBy(s => s.Latency).First();
            var cityOfServer = Inventory.CityOf(server);
            return new Connection
            {
                Server = server,
                Protocol = protocol != null && server.Serves(protocol.Slug) ? protocol : Inventory.Protocols.First(p => server.Serves(p.Slug)),
                City = cityOfServer,
                Country = Inventory.CountryOf(cityOfServer),
                Request = request
            };
        }

        private CancellationToken Renew()
        {
            _session.Cancel();
            _session = new CancellationTokenSource();
            return _session.Token;
        }

        private void Enqueue(Func<Task> work)
        {
            _tail = _tail.ContinueWith(_ => work(), TaskScheduler.Default).Unwrap();
        }

        private async Task DialAsync(ConnectionRequest request, Connection resumed, CancellationToken token)
        {
            VpnError error = null;
            var connection = resumed;
            if (!_initialized)
            {
                error = new VpnError(VpnErrorCode.NotInitialized, "The VPN SDK is not initialized.");
            }
            else if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                error = new VpnError(VpnErrorCode.CredentialsMissing, "No VPN credentials are set.");
            }
            else if (resumed == null)
            {
                connection = Resolve(request, out error);
            }

            Raise(VpnState.Connecting, connection);
            if (error != null)
            {
                lock (_gate)
                {
                    if (!token.IsCancellationRequested)
                    {
                        _dialing = false;
                        _killSwitchEngaged = request.KillSwitch;
                    }
                }

                Raise(VpnState.Disconnected, null, error);
                return;
            }

            try
            {
                // a dial takes three round trips to the server
                await Task.Delay(connection.Server.Latency * 3, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            lock (_gate)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                _dialing = false;
                _killSwitchEngaged = false;
            }

            if (resumed == null)
            {
                _bytesSent = 0;
                _bytesReceived = 0;
                connection.ConnectedAt = DateTime.UtcNow;
            }

            Raise(VpnState.Connected, connection);
            if (connection.Server.UnableToBrowse)
            {
                UnableToBrowse?.Invoke(this, new VpnStateChangedEventArgs { State = VpnState.Connected, Connection = connection });
            }
            else
            {
                _ = PumpAsync(token);
            }
        }

        private async Task PumpAsync(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(PacketInterval, token);
                    lock (_raiseGate)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (State != VpnState.Connected)
                        {
                            continue;
                        }

                        _bytesSent += _random.Next(1, 64) * 1024;
                        _bytesReceived += _random.Next(4, 512) * 1024;
                        PacketsTransmitted?.Invoke(this, new PacketsTransmittedEventArgs { BytesSent = _bytesSent, BytesReceived = _bytesReceived });
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void Raise(VpnState state, Connection connection, VpnError error = null)
        {
            lock (_raiseGate)
            {
                State = state;
                Connection = connection;
                StateChanged?.Invoke(this, new VpnStateChangedEventArgs
                {
                    State = state,
                    Connection = connection,
                    Error = error,
                    KillSwitchEngaged = _killSwitchEngaged
                });
            }
        }
    }
}
