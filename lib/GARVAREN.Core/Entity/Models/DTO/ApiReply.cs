using System.Collections.Generic;

namespace GARVAREN.Entity.Models.DTO
{
    /// <summary>
    /// The header every reply of the provider's API carries; response_code 200 is success.
    /// </summary>
    public class Header
    {
        public int response_code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// A reply of the provider's API without a body the app reads.
    /// </summary>
    public class ApiReply
    {
        public Header header { get; set; }
    }

    /// <summary>
    /// A reply of the provider's API with its body.
    /// </summary>
    public class ApiReply<TBody> : ApiReply
    {
        public TBody body { get; set; }
    }

    /// <summary>
    /// The account reply (profile, or the VPN password of a VPN user name).
    /// </summary>
    public class LoginReply : ApiReply<Body>
    {
    }

    /// <summary>
    /// The profile of the signed-in account.
    /// </summary>
    public class ProfileReply : LoginReply
    {
    }

    /// <summary>
    /// Reply to killing the other session on the account's dedicated IP.
    /// </summary>
    public class DedicatedIP : ApiReply
    {
    }

    public class TicketReply : ApiReply<TicketBody>
    {
    }

    public class TicketBody
    {
        public string status { get; set; }
        public string ticket_id { get; set; }
    }

    public class DevicesReply : ApiReply<SetupDevicesBody>
    {
    }

    public class SetupDevicesBody
    {
        public List<SetupDevice> setup_devices { get; set; }
    }

    public class SetupDevice
    {
        public string title { get; set; }
        public string light_x1 { get; set; }
        public string url { get; set; }
    }

    public class ReferAFriendReply : ApiReply<ReferAFriendBody>
    {
    }

    public class ReferAFriendBody
    {
        public string ReferalLink { get; set; }
    }

    /// <summary>
    /// Tokens given for the user name and password of a client that signed in before the browser sign-in.
    /// </summary>
    public class MigrationReply : ApiReply<MigrationBody>
    {
    }

    public class MigrationBody
    {
        public string token { get; set; }
        public string refreshToken { get; set; }
    }

    public class PortForwardingReply : ApiReply<PortForwardingBody>
    {
    }

    public class PortForwardingBody
    {
        public bool eligible { get; set; }
        public bool all_ports { get; set; }
        public List<int> ports { get; set; }
    }

    /// <summary>
    /// The version on offer, where its installer and release notes are.
    /// </summary>
    public class UpdateReply : ApiReply<UpdateBody>
    {
    }

    public class UpdateBody
    {
        public string version { get; set; }
        public bool force_update { get; set; }
        public string setup_url { get; set; }
        public string release_notes_url { get; set; }
    }
}
