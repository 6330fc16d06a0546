using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;

namespace GARVAREN.Service.Contracts
{
    /// <summary>
    /// The VPN tunnel: locations, connect, disconnect and the connection's status, over the VPN SDK.
    /// </summary>
    public interface IAtomService
    {
        event Action<InitializingStatusModel> InitializingStatusChanged;

        /// <summary>
        /// Connecting, Connected (also when paused, with IsPaused) and Disconnected, with the location and any error;
        /// after Connected, IsUTBOccured when the connection passes no traffic.
        /// </summary>
        event Action<StatusModel> StatusChanged;

        event Action<StatusModel> PacketTransmitOccured;

        /// <summary>
        /// Raised after StatusChanged(Disconnected) with the location the connection had.
        /// </summary>
        event Action<AfterConnectionModel> DisconnectedOccured;

        Task Initialize(string secretKey, string appName);

        void RegisterEvents();

        /// <summary>
        /// Hands AtomModel.Username and AtomModel.Password to the SDK.
        /// </summary>
        void SetCredentials();

        Task<List<ProtocolModel>> GetProtocols();

        /// <summary>
        /// Countries with a server for the protocol (name or slug; empty: AtomModel.protoselection; "automatic": any).
        /// </summary>
        Task<List<CountryModel>> GetCountriesWithPingByProtocol(string protocol = null);

        List<CountryModel> GetAtomCountriesByProtocolSync(string protocol);

        Task<List<CityModel>> GetCities();

        Task<List<CityModel>> GetCitiesByProtocol(string protocol = null);

        List<CityModel> GetCitiesByProtocolSync(string protocol);

        Task<LocationModel> GetFastestLocationByProtocol(string protocol);

        int GetPingForDedicatedIP();

        LocationModel GetConnectedLocation();

        void QuickConnect(string protocol, bool useFallback, bool allowLocalNetwork);

        Task ConnectCountry(string country, string protocol, bool useFallback, ConnectingFrom connectingFrom, bool allowLocalNetwork,
            string nasIdentifier = "", bool gotThumbsUp = false, bool gotThumbsDown = false, bool isChangeServer = false,
            bool? obfuscated = null, bool? tor = null, bool? quantumResistant = null, bool? p2p = null, bool? virtualServer = null);

        Task ConnectCity(string city, string protocol, bool useFallback, bool allowLocalNetwork,
            string nasIdentifier = "", bool gotThumbsUp = false, bool gotThumbsDown = false, bool isChangeServer = false,
            bool? obfuscated = null, bool? tor = null, bool? quantumResistant = null, bool? p2p = null, bool? virtualServer = null);

        Task ConnectDedicatedIP(string host, string protocol, bool allowLocalNetwork);

        /// <summary>
        /// isFinal false: a new connection follows at once, so the app shows no "disconnected" notification.
        /// </summary>
        void Disconnect(bool isFinal = true);

        void Cancel();

        void Pause();

        void Resume();

        /// <summary>
        /// Lets the internet out again after the kill switch blocked it.
        /// </summary>
        void DisableIKS();

        void RedialFromIKS();

        void ReconnectAfterUTB();
    }
}
