// Stand-in for the provider's server: the accounts and information it serves, read from accounts.json.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

public class ProviderData
{
    public UpdateInfo Update { get; set; } = new();
    public List<Notification> Notifications { get; set; } = new();
    public List<Account> Accounts { get; set; } = new();

    public Account? Find(string email) =>
        Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public static ProviderData Load(string path) => JsonSerializer.Deserialize<ProviderData>(File.ReadAllText(path),
        new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower })!;
}

public class Account
{
    public string Email { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Username { get; set; } = "";
    public string Status { get; set; } = "";
    public string Plan { get; set; } = "";
    public string BillingCycle { get; set; } = "";
    public string Expiry { get; set; } = "";
    public bool GracePeriod { get; set; }
    public int DaysRemaining { get; set; }
    public string LoginMethod { get; set; } = "";
    public string PaymentGateway { get; set; } = "";
    public string ClientId { get; set; } = "";
    public List<VpnUser> VpnUsernames { get; set; } = new();
    public List<Addon> Addons { get; set; } = new();
    public DedicatedIp? DedicatedIp { get; set; }
    public PortForwarding? PortForwarding { get; set; }
    public List<Device> Devices { get; set; } = new();
    public string ReferLink { get; set; } = "";
    /// <summary>False for every account (not read from the data file); only the test-only endpoint sets it.</summary>
    [JsonIgnore]
    public bool Paid { get; set; }
}

/// <summary>The issued tokens and each account's chosen VPN user, kept in a file so that they outlive a restart.</summary>
public class Sessions
{
    public ConcurrentDictionary<string, Session> AccessTokens { get; set; } = new();
    public ConcurrentDictionary<string, Session> RefreshTokens { get; set; } = new();
    public ConcurrentDictionary<string, string> SelectedVpnUsers { get; set; } = new();

    public static Sessions Load(string path) => File.Exists(path) ? JsonSerializer.Deserialize<Sessions>(File.ReadAllText(path))! : new();

    public void Save(string path)
    {
        lock (this)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
    }
}

public record Session(string Email, DateTime Expires);
public record Credentials(string username, string password);
public record VpnUser(string Username, string Status, string Password, string? ExpiryReason);
public record Addon(string Title, string Slug, string Expiry);
public record Device(string Title, string Image, string Url);
public record PortForwarding(bool AllPorts, List<int> Ports);
public record Notification(int Id, string Title, string Message, string CTATitle, string Action, string Destination);
public record UpdateInfo(string Version = "", string SetupFile = "", string ReleaseNotes = "", bool ForceUpdate = false);
public record DedicatedIp(string Ip, string Iso, string Country, List<string> Hosts);
