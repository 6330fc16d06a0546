using System.Threading.Tasks;
using GARVAREN.Entity.Models.DTO;

namespace GARVAREN.Service.Contracts
{
    /// <summary>
    /// The provider's account API. A reply's header.response_code tells success (200) or the API's error;
    /// a token the server refuses even after a refresh throws ForceLogoutException.
    /// </summary>
    public interface IDialerToServerService
    {
        Task<ProfileReply> GetUserProfile();
        /// <summary>The encrypted VPN password of one of the account's VPN user names (body.password).</summary>
        Task<LoginReply> GetAuthenticationKeyByUserName(string username, string uuid);
        Task<TicketReply> CreateTicketInZendesk(string comment);
        Task<DedicatedIP> KillDedicatedIpSession(string serverIp);
        Task<DevicesReply> GetSetupOtherDevices();
        Task<ReferAFriendReply> GetReferAFrinedCountAndLink();
        /// <summary>The version on offer with its installer and release notes URLs.</summary>
        Task<UpdateReply> GetUpdateInformation();
    }
}
