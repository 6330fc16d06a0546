/*
 * Wraps account endpoints of the provider's server, one method each. Each method builds the path,
 * and for a post an anonymous body object, then returns ApiClient.Send's task typed to the reply
 * DTO. Nothing is awaited, caught or checked here, so failures and error codes reach the caller as
 * Send reports them.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    /// <summary>
    /// The provider's account API over HTTP.
    /// </summary>
    public class DialerToServerService : IDialerToServerService
    {
        public Task<ProfileReply> GetUserProfile()
        {
            return ApiClient.Send<ProfileReply>(HttpMethod.Get, "/api/profile");
        }

        public Task<LoginReply> GetAuthenticationKeyByUserName(string username, string uuid)
        {
            // Null becomes an empty string because Uri.EscapeDataString throws on null. Escaping
            // stops an & or a space from breaking the query: "a b&c" goes out as a%20b%26c.
            return ApiClient.Send<LoginReply>(HttpMethod.Get,
                $"/api/vpn-password?username={Uri.EscapeDataString(username ?? string.Empty)}&uuid={Uri.EscapeDataString(uuid ?? string.Empty)}");
        }

        public Task<TicketReply> CreateTicketInZendesk(string comment)
        {
            return ApiClient.Send<TicketReply>(HttpMethod.Post, "/api/tickets", new { comment });
        }

        public Task<DedicatedIP> KillDedicatedIpSession(string serverIp)
        {
            return ApiClient.Send<DedicatedIP>(HttpMethod.Post, "/api/dedicated-ip/kill-session", new { server_ip = serverIp });
        }

        public Task<DevicesReply> GetSetupOtherDevices()
        {
            return ApiClient.Send<DevicesReply>(HttpMethod.Get, "/api/devices");
        }

        public Task<ReferAFriendReply> GetReferAFrinedCountAndLink()
        {
            return ApiClient.Send<ReferAFriendReply>(HttpMethod.Get, "/api/refer");
        }

        public Task<UpdateReply> GetUpdateInformation()
        {
            return ApiClient.Send<UpdateReply>(HttpMethod.Get, "/api/update", authorize: false);
        }
    }
}
