using System.Web;
using GARVAREN.Core.Exceptions;
using GARVAREN.Core.Models;
using GARVAREN.Descifrar;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Helper;
using GARVAREN.Service.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Xunit;

namespace GARVAREN.Tests
{
    /// <summary>
    /// The web services and the browser sign-in against the provider's server stand-in, hosted here on a loopback port.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly DialerToServerService _dialer = new DialerToServerService();

        public ServerTests()
        {
            // Each test gets its own folder, so the tokens kept on disk and the server's sessions
            // file never pass between tests. Dispose deletes the folder.
            ApiSettings.DataFolder = Directory.CreateTempSubdirectory("garvaren-tests-").FullName;
            // AuthTokenHelper is static, so a token held in memory by an earlier test is dropped
            // here.
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(null);
        }

        public void Dispose()
        {
            // Logs out first so that no token from this test stays in memory for the next.
            AuthTokenHelper.Logout();
            Directory.Delete(ApiSettings.DataFolder, true);
        }

        private static async Task<WebApplication> StartServer()
        {
            // Port 0 lets the system pick a free port. The sessions file lives in this test's
            // folder, so a second StartServer in the same test reads the sessions of the first.
            var server = ProviderServerHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--TestMode=true", "--Logging:LogLevel:Default=Warning",
                "--SessionsFile=" + Path.Combine(ApiSettings.DataFolder, "sessions.json") });
            await server.StartAsync();
            // Read only after StartAsync, because the port is chosen when the server binds.
            ApiSettings.BaseUrl = server.Urls.First();
            return server;
        }

        /// <summary>
        /// As the login button: the app opens the sign-in page, the "browser" here submits the e-mail and loads the page's
        /// image from the app's listener, and the code brought back is exchanged for the token.
        /// </summary>
        private static async Task SignIn(string email)
        {
            string signInPage = null;
            var received = new TaskCompletionSource<string>();
            // Uses TrySetResult because the event may fire more than once; only the first code
            // counts, and a second does not throw.
            Action<string> onCode = code => received.TrySetResult(code);
            // The sign-in URL is captured here instead of opening a browser.
            AuthTokenHelper.OpenBrowser = url => signInPage = url;
            AuthTokenHelper.AuthCodeReceived += onCode;
            try
            {
                AuthTokenHelper.IntiateTokenRequest();
                var query = HttpUtility.ParseQueryString(new Uri(signInPage).Query);
                using var browser = new HttpClient();
                // a code that another page sends to the app's listener is not taken
                (await browser.GetAsync(query["redirect_uri"] + "?code=F0REIGN1")).EnsureSuccessStatusCode();
                // The form carries back the page's redirect_uri and state. The reply's image src,
                // once HTML-decoded, points at the app's listener, and loading it is what hands
                // the code to the app.
                var page = await (await browser.PostAsync(ApiSettings.BaseUrl + "/oauth/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
                    { ["email"] = email, ["redirect_uri"] = query["redirect_uri"], ["state"] = query["state"] }))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                (await browser.GetAsync(HttpUtility.HtmlDecode(page.Split("<img src=\"")[1].Split('"')[0]))).EnsureSuccessStatusCode();
                // Waits at most ten seconds for AuthCodeReceived; after that, WaitAsync throws a
                // TimeoutException.
                var code = await AuthTokenHelper.GetAuthTokenFromCode(await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                await AuthTokenHelper.GenerateAuthToken(code.AuthCode.Code);
            }
            finally
            {
                // Removed in finally so that a later sign-in cannot complete this test's
                // TaskCompletionSource.
                AuthTokenHelper.AuthCodeReceived -= onCode;
            }
        }

        /// <summary>
        /// Sign-in with several VPN user names: the password of the one chosen, as ProcessLoginReply gets and decrypts it.
        /// </summary>
        [Fact]
        public async Task SignInGivesTheProfileAndThePasswordOfTheChosenVpnUser()
        {
            await using var server = await StartServer();
            await SignIn("sam@example.com");

            var profile = (await _dialer.GetUserProfile()).body;
            Assert.Equal(("sam@example.com", nameof(LoginMethod.email)), (profile.Email, profile.Method));
            Assert.Equal(new[] { "sam_home", "sam_office" }, profile.VPNUsers.Select(u => u.username));
            var reply = await _dialer.GetAuthenticationKeyByUserName("sam_office", (await AuthTokenHelper.GetAuthToken()).UserId);
            // The password arrives encrypted and is read the way ProcessLoginReply reads it.
            Assert.Equal("Sam-Office-8813", Manager.Decrypt(reply.body.password, true));
        }

        [Fact]
        public async Task ARefusedCodeOrTokenTakesTheErrorPaths()
        {
            await using var server = await StartServer();
            // A code the server refuses surfaces as GARVARENCoreException with ErrorCode 4001.
            var error = await Assert.ThrowsAsync<GARVARENCoreException>(() => AuthTokenHelper.GenerateAuthToken("BADC0DE1"));
            Assert.Equal(4001, error.ErrorCode);

            // a token the server does not know, and its refresh token refused too: the user must sign in anew
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(new Authentication
            {
                Token = "stale", RefreshToken = "stale", ExpiresIn = 3600, TokenGenerationTime = DateTime.UtcNow
            });
            await Assert.ThrowsAsync<ForceLogoutException>(() => _dialer.GetUserProfile());
            // A forced logout also drops the cached token.
            Assert.Null(AuthTokenHelper.RetrieveAuthTokenFromCache());

            // a server that fails, and refuses nothing, keeps the tokens
            await using var failing = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            failing.MapPost("/oauth/token", () => Results.StatusCode(503));
            await failing.StartAsync();
            ApiSettings.BaseUrl = failing.Urls.First();
            // Made an hour ago with a 60-second life, so GetAuthToken must try to renew it.
            var expired = new Authentication { Token = "old", RefreshToken = "kept", ExpiresIn = 60, TokenGenerationTime = DateTime.UtcNow.AddHours(-1) };
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(expired);
            await Assert.ThrowsAsync<HttpRequestException>(() => AuthTokenHelper.GetAuthToken());
            // It is still the same instance: a failed renewal neither replaces the cached token
            // nor drops it.
            Assert.Same(expired, AuthTokenHelper.RetrieveAuthTokenFromCache());
        }

        /// <summary>
        /// The next start finds the token kept on disk; once it has expired, the next call renews it first.
        /// </summary>
        [Fact]
        public async Task TheKeptTokenIsRenewedOnceItHasExpired()
        {
            await using var server = await StartServer();
            await SignIn("alex@example.com");
            // Dropping the token from memory makes the next read come from disk, as on a new start
            // of the app.
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(null);
            var kept = AuthTokenHelper.RetrieveAuthTokenFromCache();
            // Moving the generation time back by ExpiresIn leaves the token just expired (for
            // example 3600 s back for a 3600 s token), so the next call must renew it first.
            kept.TokenGenerationTime = kept.TokenGenerationTime.AddSeconds(-kept.ExpiresIn);
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(kept);

            Assert.Equal("alex@example.com", (await _dialer.GetUserProfile()).body.Email);
            Assert.NotEqual(kept.Token, (await AuthTokenHelper.GetAuthToken()).Token);
        }

        /// <summary>
        /// The next start after a restart of the server: the kept token and its refresh token still hold, and the VPN user
        /// whose password was asked for last is answered as the chosen one (no chooser).
        /// </summary>
        [Fact]
        public async Task TheSessionAndTheChosenVpnUserOutliveARestartOfTheServer()
        {
            // The first server is disposed before the second starts. The sessions file they share
            // is all the second knows of the first.
            await using (var server = await StartServer())
            {
                await SignIn("sam@example.com");
                // Asking for sam_office's password is what makes that user the chosen one.
                await _dialer.GetAuthenticationKeyByUserName("sam_office", (await AuthTokenHelper.GetAuthToken()).UserId);
            }
            await using var restarted = await StartServer();
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(null);
            var kept = AuthTokenHelper.RetrieveAuthTokenFromCache();
            Assert.Equal("sam_office", (await _dialer.GetUserProfile()).body.VPNUsers.Single(u => u.is_selected).username);
            // The kept token still holds after the restart, so it is not renewed.
            Assert.Equal(kept.Token, (await AuthTokenHelper.GetAuthToken()).Token);

            kept.TokenGenerationTime = kept.TokenGenerationTime.AddSeconds(-kept.ExpiresIn);
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(kept);
            Assert.Equal("sam@example.com", (await _dialer.GetUserProfile()).body.Email);
            Assert.NotEqual(kept.Token, (await AuthTokenHelper.GetAuthToken()).Token);
        }

        /// <summary>
        /// What the account page (ProfileViewModel) shows, unpaid until a test pays it; its "delete account" files a ticket
        /// as Support's form does.
        /// </summary>
        [Fact]
        public async Task AccountPage_ShowsThePlanUnpaidUntilPaid_AndFilesATicket()
        {
            await using var server = await StartServer();
            await SignIn("alex@example.com");
            var alex = (await _dialer.GetUserProfile()).body;
            Assert.Equal(("alex", "Active", "yearly", "2027-03-31", "Dedicated IP, Port Forwarding", false, "unpaid"), (alex.Username, alex.Status,
                alex.BillingCycle, alex.ExpiryDate, string.Join(", ", alex.ActiveAddons.Select(a => a.Title)), alex.HasSubscription, alex.ClientType));

            // This endpoint is served only because StartServer passes TestMode=true. It marks the
            // account paid.
            using var test = new HttpClient();
            (await test.PostAsync(ApiSettings.BaseUrl + "/test/accounts/alex@example.com/paid", null)).EnsureSuccessStatusCode();
            alex = (await _dialer.GetUserProfile()).body;
            Assert.Equal((true, "premium"), (alex.HasSubscription, alex.ClientType));

            // Only the status and a non-empty id are checked; the id's value comes from the
            // server.
            var ticket = (await _dialer.CreateTicketInZendesk("Request for Account deletion")).body;
            Assert.Equal("success", ticket.status);
            Assert.NotEmpty(ticket.ticket_id);
        }

        /// <summary>
        /// Devices, refer a friend and the add-on offers; an account without a devices list gets the kept list, and the
        /// content stays readable when the server is gone.
        /// </summary>
        [Fact]
        public async Task DevicesReferLinkAndContent_WithTheKeptCopies()
        {
            // A single CachingService outlives the server, so what it fetched while the server ran
            // can still be read afterwards.
            var caching = new CachingService();
            await using (var server = await StartServer())
            {
                await SignIn("alex@example.com");
                Assert.Equal(new[] { "Windows", "Android", "IOS" }, (await _dialer.GetSetupOtherDevices()).body.setup_devices.Select(d => d.title));
                Assert.Equal("https://www.provider.example/refer/alex-7K2P", (await _dialer.GetReferAFrinedCountAndLink()).body.ReferalLink);
                // Both pieces of content are fetched while the server runs, so copies are kept for
                // the reads after it stops.
                caching.GetContent("dedicated-ip-addon-details-en.html");
                caching.GetContent("setup-other-devices");
                // The expired account gets a non-200 reply for devices, which is the case where
                // the kept list is used.
                await SignIn("expired@example.com");
                Assert.NotEqual(200, (await _dialer.GetSetupOtherDevices()).header.response_code);
            }
            Assert.Contains("Dedicated IP", caching.GetContent("dedicated-ip-addon-details-en.html"));
            Assert.Equal(4, JsonConvert.DeserializeObject<SetupDevicesBody>(caching.GetContent("setup-other-devices")).setup_devices.Count);
            // Content that was never fetched gives null rather than an error.
            Assert.Null(caching.GetContent("password-manager-addon-details-en.html"));
        }

        [Fact]
        public async Task PortForwardingDetailsAndDedicatedIpSession()
        {
            var portForwarding = new PortForwardingDetailsService();
            await using (var server = await StartServer())
            {
                await SignIn("alex@example.com");
                var details = await portForwarding.GetPortForwardingDetails();
                Assert.Equal((PortForwardingDetailsStatus.DefinedPortsEnabled, "8080, 8443"), (details.Status, details.PortNumbers));
                // Asked while alex, who has this dedicated IP, is signed in.
                Assert.Equal(200, (await _dialer.KillDedicatedIpSession("203.0.113.23")).header.response_code);

                await SignIn("sam@example.com");
                Assert.Equal(PortForwardingDetailsStatus.IneligibleAccount, (await portForwarding.GetPortForwardingDetails()).Status);
            }
            // With the server gone the status is Failed; no exception is thrown.
            Assert.Equal(PortForwardingDetailsStatus.Failed, (await portForwarding.GetPortForwardingDetails()).Status);
        }

        /// <summary>
        /// The update check and the dashboard's notice, both asked for before sign-in.
        /// </summary>
        [Fact]
        public async Task UpdateInformationAndNoticeNeedNoSignIn()
        {
            await using var server = await StartServer();
            // There is no SignIn in this test: the update check and the notice must work without a
            // token.
            var update = (await _dialer.GetUpdateInformation()).body;
            Assert.Equal("1.1.0", update.version);
            // The setup URL points at the server that answered.
            Assert.StartsWith(ApiSettings.BaseUrl, update.setup_url);
            Assert.Equal("Port forwarding", new DashboardNotificationsService().GetNotification().Title);
        }
    }
}
