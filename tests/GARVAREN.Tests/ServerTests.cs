using System.Net;
using System.Web;
using GARVAREN.Core.Exceptions;
using GARVAREN.Core.Models;
using GARVAREN.Descifrar;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Helper;
using GARVAREN.Service.Services;
using Microsoft.AspNetCore.Builder;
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
            ApiSettings.DataFolder = Directory.CreateTempSubdirectory("garvaren-tests-").FullName;
            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(null);
        }

        public void Dispose()
        {
            AuthTokenHelper.Logout();
            Directory.Delete(ApiSettings.DataFolder, true);
        }

        private static async Task<WebApplication> StartServer(int tokenLifetimeSeconds = 3600)
        {
            var server = ProviderServerHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--TestMode=true",
                $"--TokenLifetimeSeconds={tokenLifetimeSeconds}", "--Logging:LogLevel:Default=Warning" });
            await server.StartAsync();
            ApiSettings.BaseUrl = server.Urls.First();
            return server;
        }

        /// <summary>
        /// The app opens the sign-in page; the "browser" here submits the e-mail and follows the redirect to the app's listener.
        /// </summary>
        private static async Task<string> SignInInBrowser(string email)
        {
            string signInPage = null;
            var received = new TaskCompletionSource<string>();
            Action<string> onCode = code => received.TrySetResult(code);
            AuthTokenHelper.OpenBrowser = url => signInPage = url;
            AuthTokenHelper.AuthCodeReceived += onCode;
            try
            {
                AuthTokenHelper.IntiateTokenRequest();
                var redirect = HttpUtility.ParseQueryString(new Uri(signInPage).Query)["redirect_uri"];
                using var browser = new HttpClient();
                var page = await browser.PostAsync(ApiSettings.BaseUrl + "/oauth/authorize",
                    new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["redirect_uri"] = redirect }));
                Assert.Equal(HttpStatusCode.OK, page.StatusCode);
                return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                AuthTokenHelper.AuthCodeReceived -= onCode;
            }
        }

        private static async Task SignIn(string email)
        {
            var code = await AuthTokenHelper.GetAuthTokenFromCode(await SignInInBrowser(email));
            await AuthTokenHelper.GenerateAuthToken(code.AuthCode.Code);
        }

        [Fact]
        public async Task SignInCodeGivesTokenProfileAndVpnPassword()
        {
            await using var server = await StartServer();
            var code = await AuthTokenHelper.GetAuthTokenFromCode(await SignInInBrowser("alex@example.com"));
            await AuthTokenHelper.GenerateAuthToken(code.AuthCode.Code);
            var uuid = (await AuthTokenHelper.GetAuthToken()).UserId;

            var profile = await _dialer.GetUserProfile();
            Assert.Equal(200, profile.header.response_code);
            Assert.Equal("alex@example.com", profile.body.Email);
            Assert.Equal(nameof(LoginMethod.email), profile.body.Method);
            var vpnUser = Assert.Single(profile.body.VPNUsers);
            Assert.Equal("dedicated_ip", profile.body.ActiveAddons[0].Slug);

            var reply = await _dialer.GetAuthenticationKeyByUserName(vpnUser.username, uuid);
            Assert.Equal("Alex-VPN-2731", Manager.Decrypt(reply.body.password, true));

            var foreign = await _dialer.GetAuthenticationKeyByUserName("sam_home", uuid);
            Assert.NotEqual(200, foreign.header.response_code);
            Assert.Null(foreign.body);
        }

        /// <summary>
        /// What the sign-in's checks read: the VPN user's status as the app compares it (UserStatusCode names and
        /// Resources.InActive, "InActive"), an account without VPN user names, and, after a log out, the password of
        /// the VPN user chosen among several.
        /// </summary>
        [Fact]
        public async Task SignInChecksReadTheStatusAndTheChosenVpnUser()
        {
            await using var server = await StartServer();
            foreach (var (email, status) in new[] { ("disabled@example.com", nameof(UserStatusCode.Disabled)), ("inactive@example.com", "InActive") })
            {
                await SignIn(email);
                Assert.Equal(status, Assert.Single((await _dialer.GetUserProfile()).body.VPNUsers).status);
            }
            await SignIn("nouser@example.com");
            Assert.Empty((await _dialer.GetUserProfile()).body.VPNUsers);

            AuthTokenHelper.Logout();
            Assert.Null(AuthTokenHelper.RetrieveAuthTokenFromCache());
            await SignIn("sam@example.com");
            var chosen = (await _dialer.GetUserProfile()).body.VPNUsers.Single(u => u.username == "sam_office");
            var reply = await _dialer.GetAuthenticationKeyByUserName(chosen.username, (await AuthTokenHelper.GetAuthToken()).UserId);
            Assert.Equal("Sam-Office-8813", Manager.Decrypt(reply.body.password, true));
        }

        [Fact]
        public async Task AccountIsUnpaidUntilATestMarksItPaid()
        {
            await using var server = await StartServer();
            await SignIn("sam@example.com");
            var profile = (await _dialer.GetUserProfile()).body;
            Assert.False(profile.HasSubscription);
            Assert.Equal("unpaid", profile.ClientType);
            Assert.Equal(2, profile.VPNUsers.Count);
            Assert.Equal(nameof(UserStatusCode.Expired), profile.VPNUsers[1].status);

            using var test = new HttpClient();
            (await test.PostAsync(ApiSettings.BaseUrl + "/test/accounts/sam@example.com/paid", null)).EnsureSuccessStatusCode();
            profile = (await _dialer.GetUserProfile()).body;
            Assert.True(profile.HasSubscription);
            Assert.Equal("standard", profile.ClientType);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedFromTheCacheAfterARestart()
        {
            await using var server = await StartServer(tokenLifetimeSeconds: 1);
            await SignIn("alex@example.com");
            var first = AuthTokenHelper.RetrieveAuthTokenFromCache();

            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(null);
            Assert.False(AuthTokenHelper.IsAuthTokenAvailableInCache());
            Assert.True(AuthTokenHelper.IsAuthTokenAvailableInRegCache());
            await Task.Delay(1500);
            Assert.True(AuthTokenHelper.RetrieveAuthTokenFromCache().IsTokenExpired);

            var profile = await _dialer.GetUserProfile();
            Assert.Equal("alex@example.com", profile.body.Email);
            Assert.NotEqual(first.Token, (await AuthTokenHelper.GetAuthToken()).Token);
        }

        [Fact]
        public async Task UnknownAccountBadCodeAndRefusedTokenTakeTheErrorPaths()
        {
            await using var server = await StartServer();
            using var browser = new HttpClient();
            var page = await browser.PostAsync(ApiSettings.BaseUrl + "/oauth/authorize",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "nobody@example.com" }));
            Assert.Equal(HttpStatusCode.NotFound, page.StatusCode);

            var error = await Assert.ThrowsAsync<GARVARENCoreException>(() => AuthTokenHelper.GenerateAuthToken("BADC0DE1"));
            Assert.Equal(4001, error.ErrorCode);

            AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(new Authentication
            {
                Token = "stale", RefreshToken = "stale", ExpiresIn = 3600, TokenGenerationTime = DateTime.UtcNow
            });
            await Assert.ThrowsAsync<ForceLogoutException>(() => _dialer.GetUserProfile());
            Assert.Null(AuthTokenHelper.RetrieveAuthTokenFromCache());
        }

        /// <summary>
        /// The fields the account page (ProfileViewModel.UpdateProfile) reads, and the status that shows its renew button.
        /// </summary>
        [Fact]
        public async Task ProfileCarriesWhatTheAccountPageShows()
        {
            await using var server = await StartServer();
            await SignIn("sam@example.com");
            var sam = (await _dialer.GetUserProfile()).body;
            Assert.Equal(("sam", "monthly", "Active"), (sam.Username, sam.BillingCycle, sam.Status));
            Assert.True(DateTimeOffset.TryParse(sam.ExpiryDate, out _));
            Assert.Equal((true, 5), (sam.GracePeriod, sam.DaysRemaining));
            Assert.Equal("https://www.provider.example/refer/sam-Q9W4", sam.ReferralLink);

            await SignIn("alex@example.com");
            var addon = (await _dialer.GetUserProfile()).body.ActiveAddons[0];
            Assert.Equal(("Dedicated IP", "2027-03-31"), (addon.Title, addon.Expiry));

            await SignIn("expired@example.com");
            Assert.Equal(nameof(UserStatusCode.Expired), (await _dialer.GetUserProfile()).body.Status);
        }

        [Fact]
        public async Task EachTicketGetsANewNumber()
        {
            await using var server = await StartServer();
            await SignIn("alex@example.com");
            var first = await _dialer.CreateTicketInZendesk("Request for Account deletion");
            var second = await _dialer.CreateTicketInZendesk("The app does not connect.");
            Assert.Equal("success", first.body.status);
            Assert.False(string.IsNullOrEmpty(first.body.ticket_id));
            Assert.NotEqual(first.body.ticket_id, second.body.ticket_id);
        }

        [Fact]
        public async Task DevicesWithFallbackReferLinkAndCachedContent()
        {
            var caching = new CachingService();
            await using (var server = await StartServer())
            {
                await SignIn("alex@example.com");
                var devices = await _dialer.GetSetupOtherDevices();
                Assert.Equal(new[] { "Windows", "Android", "IOS" }, devices.body.setup_devices.Select(d => d.title));
                Assert.Equal("https://www.provider.example/refer/alex-7K2P", (await _dialer.GetReferAFrinedCountAndLink()).body.ReferalLink);
                Assert.Contains("Dedicated IP", caching.GetContent("dedicated-ip-addon-details-en.html"));
                // no list for this account: the answer on which DevicesViewModel shows the cached list below
                await SignIn("expired@example.com");
                Assert.NotEqual(200, (await _dialer.GetSetupOtherDevices()).header.response_code);
                Assert.Equal(4, JsonConvert.DeserializeObject<SetupDevicesBody>(caching.GetContent("setup-other-devices")).setup_devices.Count);
            }
            // server gone: the kept copies
            Assert.Contains("Dedicated IP", caching.GetContent("dedicated-ip-addon-details-en.html"));
            Assert.Equal(4, JsonConvert.DeserializeObject<SetupDevicesBody>(caching.GetContent("setup-other-devices")).setup_devices.Count);
            Assert.Null(caching.GetContent("password-manager-addon-details-en.html"));
        }

        [Fact]
        public async Task PortForwardingAndDedicatedIpSession()
        {
            var portForwarding = new PortForwardingDetailsService();
            await using (var server = await StartServer())
            {
                await SignIn("alex@example.com");
                var details = await portForwarding.GetPortForwardingDetails();
                Assert.Equal(PortForwardingDetailsStatus.DefinedPortsEnabled, details.Status);
                Assert.Equal("8080, 8443", details.PortNumbers);
                Assert.Equal(200, (await _dialer.KillDedicatedIpSession("203.0.113.23")).header.response_code);

                await SignIn("sam@example.com");
                Assert.Equal(PortForwardingDetailsStatus.IneligibleAccount, (await portForwarding.GetPortForwardingDetails()).Status);
                Assert.NotEqual(200, (await _dialer.KillDedicatedIpSession("203.0.113.23")).header.response_code);
            }
            Assert.Equal(PortForwardingDetailsStatus.Failed, (await portForwarding.GetPortForwardingDetails()).Status);
        }

        [Fact]
        public async Task UpdateInformationAndNotificationPointAtTheServer()
        {
            await using var server = await StartServer();
            var update = (await _dialer.GetUpdateInformation()).body;
            Assert.Equal("1.1.0", update.version);
            Assert.StartsWith(ApiSettings.BaseUrl, update.setup_url);
            using var browser = new HttpClient();
            Assert.Contains("1.1.0", await browser.GetStringAsync(update.release_notes_url));
            Assert.Equal("Port forwarding", new DashboardNotificationsService().GetNotification().Title);
        }
    }
}
