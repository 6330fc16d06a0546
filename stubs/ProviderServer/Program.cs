// Stand-in for the provider's server (sign-in, account API, content files), bound to 127.0.0.1.
// Start: dotnet run --project stubs/ProviderServer (http://127.0.0.1:5087 unless --urls names another address).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;

ProviderServerHost.Build(args).Run();

/// <summary>
/// Builds the provider's server stand-in; a test hosts it with <see cref="Build"/> on a loopback port.
/// Options (command line or configuration): --urls (default http://127.0.0.1:5087, the app's default base URL),
/// --TestMode=true (maps the test-only endpoint that marks an account as paid), --SessionsFile (where the issued tokens and
/// the chosen VPN users are kept across a restart; default sessions.json beside accounts.json).
/// </summary>
public static class ProviderServerHost
{
    const int TokenLifetime = 3600;

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5087");
        }
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var data = ProviderData.Load(Path.Combine(AppContext.BaseDirectory, "accounts.json"));
        var codes = new ConcurrentDictionary<string, (Account Account, DateTime Expires)>();
        var sessionsFile = app.Configuration["SessionsFile"] ?? Path.Combine(AppContext.BaseDirectory, "sessions.json");
        var sessions = Sessions.Load(sessionsFile);
        var (accessTokens, refreshTokens) = (sessions.AccessTokens, sessions.RefreshTokens);
        var ticketNumber = 104000;

        IResult Error(int status, int code, string message) =>
            Results.Json(new { header = new { response_code = code, message } }, statusCode: status);
        IResult Reply(object body) => Results.Json(new { header = new { response_code = 200, message = "OK" }, body });
        Account? Caller(HttpContext context)
        {
            var auth = context.Request.Headers.Authorization.ToString();
            var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : string.Empty;
            return accessTokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.UtcNow ? data.Find(entry.Email) : null;
        }
        (string Access, string Refresh) NewTokens(Account account)
        {
            var access = NewSecret();
            var refresh = NewSecret();
            accessTokens[access] = new Session(account.Email, DateTime.UtcNow.AddSeconds(TokenLifetime));
            refreshTokens[refresh] = new Session(account.Email, DateTime.UtcNow.AddDays(30));
            sessions.Save(sessionsFile);
            return (access, refresh);
        }
        IResult IssueToken(Account account)
        {
            var (access, refresh) = NewTokens(account);
            return Results.Json(new
            {
                access_token = access, token_type = "Bearer", expires_in = TokenLifetime,
                refresh_token = refresh, refresh_expires_in = 30 * 24 * 3600, user_id = account.UserId
            });
        }
        IResult WithCaller(HttpContext context, Func<Account, IResult> answer) =>
            Caller(context) is Account account ? answer(account) : Error(401, 4010, "The access token is invalid or has expired.");

        // Sign-in page: a known e-mail gets a one-time code, shown for typing and, with the app's loopback redirect, also
        // handed to it in the background (the page's image); whichever uses the code first wins.
        app.MapGet("/oauth/authorize", (string? redirect_uri, string? state) => Page(SignInForm(redirect_uri, state, null)));
        app.MapPost("/oauth/authorize", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            string email = form["email"].ToString().Trim(), redirect = form["redirect_uri"].ToString(), state = form["state"].ToString();
            var account = data.Find(email);
            if (account == null)
            {
                return Page(SignInForm(redirect, state, $"No account is registered with {WebUtility.HtmlEncode(email)}."), 404);
            }
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            codes[code] = (account, DateTime.UtcNow.AddMinutes(10));
            var handOn = Uri.TryCreate(redirect, UriKind.Absolute, out var target) && target.IsLoopback
                ? WebUtility.HtmlEncode($"{redirect}{(redirect.Contains('?') ? "&" : "?")}code={code}&state={Uri.EscapeDataString(state)}") : null;
            return Page($"<p>Your sign-in code:</p><h2 id=\"code\">{code}</h2>" + (handOn == null ? "<p>Enter it in GARVAREN.</p>"
                : $"<p>GARVAREN takes it by itself; if it doesn't, enter it there.</p><img src=\"{handOn}\" alt=\"\" width=\"1\" height=\"1\">"));
        });
        app.MapPost("/oauth/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            if (form["grant_type"] == "authorization_code")
            {
                return codes.TryRemove(form["code"].ToString().Trim().ToUpperInvariant(), out var grant) && grant.Expires > DateTime.UtcNow
                    ? IssueToken(grant.Account) : Error(400, 4001, "The sign-in code is invalid or has expired.");
            }
            return refreshTokens.TryRemove(form["refresh_token"].ToString(), out var entry) && entry.Expires > DateTime.UtcNow
                && data.Find(entry.Email) is Account owner ? IssueToken(owner) : Error(401, 4011, "The refresh token is invalid or has expired.");
        });

        // Swaps an old VPN user name and password for tokens (IMigrationService).
        app.MapPost("/api/migrate", (Credentials request) =>
        {
            var account = data.Accounts.FirstOrDefault(a => a.VpnUsernames.Any(u =>
                string.Equals(u.Username, request.username, StringComparison.OrdinalIgnoreCase) && u.Password == request.password));
            if (account == null)
            {
                return Error(404, 4004, "No account matches this user name and password.");
            }
            var (access, refresh) = NewTokens(account);
            return Reply(new { token = access, refreshToken = refresh });
        });

        // Account API (bearer token).
        app.MapGet("/api/profile", (HttpContext context) => WithCaller(context, a => Reply(new
        {
            Email = a.Email, Username = a.Username, Status = a.Status, Method = a.LoginMethod, ClientId = a.ClientId,
            ClientType = a.Paid ? a.Plan : "unpaid", HasSubscription = a.Paid, BillingCycle = a.BillingCycle,
            ExpiryDate = a.Expiry, GracePeriod = a.GracePeriod, DaysRemaining = a.DaysRemaining, IsMigrated = true,
            PaymentGateway = new { Name = a.PaymentGateway }, ReferralLink = a.ReferLink,
            VPNUsers = a.VpnUsernames.Select(u => new { username = u.Username, status = u.Status, expiry_reason = u.ExpiryReason,
                is_selected = sessions.SelectedVpnUsers.TryGetValue(a.Email, out var chosen) && chosen == u.Username }),
            ActiveAddons = a.Addons.Select(x => new { Title = x.Title, Slug = x.Slug, Expiry = x.Expiry }),
            DedicatedIpDetail = a.DedicatedIp == null ? null : new { ip = a.DedicatedIp.Ip, iso = a.DedicatedIp.Iso, country = a.DedicatedIp.Country, hosts = a.DedicatedIp.Hosts }
        })));
        app.MapGet("/api/vpn-password", (HttpContext context, string username, string? uuid) => WithCaller(context, a =>
        {
            var user = a.VpnUsernames.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
            if (user == null || (!string.IsNullOrEmpty(uuid) && uuid != a.UserId))
            {
                return Error(404, 4041, "This VPN user name does not belong to the account.");
            }
            sessions.SelectedVpnUsers[a.Email] = user.Username;
            sessions.Save(sessionsFile);
            return Reply(new { password = Encrypt(user.Password), is_migrated = true });
        }));
        app.MapPost("/api/tickets", (HttpContext context) => WithCaller(context, a =>
            Reply(new { status = "success", ticket_id = Interlocked.Increment(ref ticketNumber).ToString() })));
        // An account without its own list gets an error; the app then shows its cached list (content/setup-other-devices).
        app.MapGet("/api/devices", (HttpContext context) => WithCaller(context, a => a.Devices.Count == 0
            ? Error(404, 4044, "No setup guides are listed for this account.")
            : Reply(new { setup_devices = a.Devices.Select(d => new { title = d.Title, light_x1 = d.Image, url = d.Url }) })));
        app.MapGet("/api/refer", (HttpContext context) => WithCaller(context, a =>
            Reply(new { ReferalLink = a.ReferLink })));
        app.MapPost("/api/dedicated-ip/kill-session", (HttpContext context) => WithCaller(context, a => a.DedicatedIp == null
            ? Error(404, 4042, "The account has no dedicated IP.")
            : Reply(new { ip = a.DedicatedIp.Ip })));
        app.MapGet("/api/port-forwarding", (HttpContext context) => WithCaller(context, a => Reply(new
        {
            eligible = a.Addons.Any(x => x.Slug == "port_forwarding"),
            all_ports = a.PortForwarding?.AllPorts ?? false,
            ports = a.PortForwarding?.Ports ?? new List<int>()
        })));

        // Public information.
        app.MapGet("/api/notifications", () => Reply(data.Notifications));
        app.MapGet("/api/update", (HttpContext context) =>
        {
            var host = $"{context.Request.Scheme}://{context.Request.Host}";
            return Reply(new
            {
                version = data.Update.Version, force_update = data.Update.ForceUpdate,
                setup_url = $"{host}/downloads/{data.Update.SetupFile}",
                release_notes_url = $"{host}/api/content/{data.Update.ReleaseNotes}"
            });
        });
        app.MapGet("/api/content/{name}", (string name) =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "content", Path.GetFileName(name));
            return File.Exists(path)
                ? Results.Text(File.ReadAllText(path), name.EndsWith(".html") ? "text/html" : "application/json")
                : Error(404, 4043, $"No content named {name}.");
        });

        // Test-only: a test marks an account as paid. Mapped only with --TestMode=true; a normal run answers every account as unpaid.
        if (app.Configuration.GetValue("TestMode", false))
        {
            app.MapPost("/test/accounts/{email}/paid", (string email) =>
            {
                var account = data.Find(email);
                if (account == null)
                {
                    return Error(404, 4004, "Unknown account.");
                }
                account.Paid = true;
                return Reply(new { email });
            });
        }
        return app;
    }

    static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

    /// <summary>
    /// Encrypts the VPN password as GARVAREN.Descifrar.Manager.Decrypt reads it: AES-256-CBC, PKCS7,
    /// key = SHA-256("GARVAREN-VPN-SECRET"), Base64(IV + ciphertext).
    /// </summary>
    public static string Encrypt(string plain)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("GARVAREN-VPN-SECRET"));
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV, PaddingMode.PKCS7);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }

    static IResult Page(string body, int status = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><title>GARVAREN sign-in</title></head><body style=\"font-family:sans-serif;margin:3em\">{body}</body></html>",
        "text/html", Encoding.UTF8, status);

    static string SignInForm(string? redirect, string? state, string? error) =>
        $"<h1>Sign in to GARVAREN</h1>{(error == null ? "" : $"<p style=\"color:#b00\">{error}</p>")}" +
        "<form method=\"post\" action=\"/oauth/authorize\"><label>E-mail <input name=\"email\" type=\"email\" required autofocus></label>" +
        $"<input type=\"hidden\" name=\"redirect_uri\" value=\"{WebUtility.HtmlEncode(redirect ?? string.Empty)}\">" +
        $"<input type=\"hidden\" name=\"state\" value=\"{WebUtility.HtmlEncode(state ?? string.Empty)}\"> <button type=\"submit\">Sign in</button></form>";
}
