using System.Collections.Generic;

namespace GARVAREN.Entity.Models.DTO
{
    /// <summary>
    /// Body of the account reply: the profile, or (password, is_migrated) for a VPN user name.
    /// </summary>
    public class Body
    {
        public string Email { get; set; }
        public string Username { get; set; }
        /// <summary>Account status: a UserStatusCode name, "InActive" or "Active".</summary>
        public string Status { get; set; }
        /// <summary>A LoginMethod name.</summary>
        public string Method { get; set; }
        public string ClientId { get; set; }
        /// <summary>The plan, or "unpaid" for an account without a paid subscription.</summary>
        public string ClientType { get; set; }
        public bool HasSubscription { get; set; }
        public string BillingCycle { get; set; }
        public string ExpiryDate { get; set; }
        public bool GracePeriod { get; set; }
        public int DaysRemaining { get; set; }
        public bool IsMigrated { get; set; }
        public int? DesiredOutcome { get; set; }
        public PaymentGateway PaymentGateway { get; set; }
        public string ReferralLink { get; set; }
        public List<VpnUsername> VPNUsers { get; set; }
        public List<ActiveAddon> ActiveAddons { get; set; }
        public DedicatedIpDetail DedicatedIpDetail { get; set; }
        /// <summary>The encrypted VPN password kept with the saved login.</summary>
        public string Secret { get; set; }
        /// <summary>The encrypted VPN password (Manager.Decrypt(password, true)).</summary>
        public string password { get; set; }
        public bool is_migrated { get; set; }
    }

    public class VpnUsername
    {
        public string username { get; set; }
        public string status { get; set; }
        public string expiry_reason { get; set; }
        public bool is_selected { get; set; }
    }

    public class ActiveAddon
    {
        public string Title { get; set; }
        public string Slug { get; set; }
        public string Expiry { get; set; }
        public string AddonText { get; set; }
        public string AddonText_AutomationId { get; set; }
    }

    public class DedicatedIpDetail
    {
        public string ip { get; set; }
        public string iso { get; set; }
        public string country { get; set; }
        public List<string> hosts { get; set; }
    }

    public class PaymentGateway
    {
        public string Name { get; set; }
    }
}
