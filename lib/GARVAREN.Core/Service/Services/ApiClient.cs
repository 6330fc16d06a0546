/*
 * Sends calls to the provider's API and turns each JSON reply into the caller's type. Send builds
 * the request, attaches the bearer token from AuthTokenHelper, and on a 401 refreshes the token
 * and sends once more before giving up with a forced logout. Parse does the JSON step for every
 * reply. The one static HttpClient is shared with the rest of the service layer.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GARVAREN.Core.Exceptions;
using GARVAREN.Service.Helper;
using Newtonsoft.Json;

namespace GARVAREN.Service.Services
{
    /// <summary>
    /// Calls the provider's API at ApiSettings.BaseUrl with the signed-in user's token.
    /// </summary>
    internal static class ApiClient
    {
        /// <summary>
        /// One client for the process, also used directly by CachingService; a reply slower than 20
        /// seconds ends in TaskCanceledException, which callers catch as "server unreachable".
        /// </summary>
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Sends a call and parses its JSON reply, whatever its response_code. A refused token is renewed once
        /// with the refresh token; refused again, the user must sign in anew (ForceLogoutException).
        /// </summary>
        internal static async Task<T> Send<T>(HttpMethod method, string path, object content = null, bool authorize = true)
        {
            // The loop has no bound of its own: the first 401 leads to one more pass, and a second
            // 401 throws, so a call sends at most two requests.
            for (var attempt = 1; ; attempt++)
            {
                // A fresh request on each pass, because HttpClient refuses to send the same
                // HttpRequestMessage twice.
                var request = new HttpRequestMessage(method, ApiSettings.BaseUrl + path);
                if (content != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                }
                if (authorize)
                {
                    // The token is read inside the loop, so the second pass asks AuthTokenHelper
                    // again after the refresh.
                    var token = await AuthTokenHelper.GetAuthToken().ConfigureAwait(false);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
                }
                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    // Calls made with authorize false never retry: their 401 goes on to the
                    // content-type check like any other reply.
                    if (authorize && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (attempt > 1)
                        {
                            AuthTokenHelper.Logout();
                            throw new ForceLogoutException("The server refused the renewed access token.");
                        }
                        // Without a cached token the refresh is handed null.
                        await AuthTokenHelper.GenerateTokenFromRefreshToken(AuthTokenHelper.RetrieveAuthTokenFromCache()?.RefreshToken).ConfigureAwait(false);
                        continue;
                    }
                    // Any JSON reply is parsed whatever its HTTP status, since API errors travel
                    // in response_code; a non-JSON reply, such as an HTML error page, becomes an
                    // exception carrying the HTTP status code.
                    if (response.Content.Headers.ContentType?.MediaType != "application/json")
                    {
                        throw new GARVARENCoreException((int)response.StatusCode, $"{path}: {response.ReasonPhrase}");
                    }
                    return Parse<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), response);
                }
            }
        }

        /// <summary>
        /// The reply as T; empty or broken JSON throws GARVARENCoreException.
        /// </summary>
        internal static T Parse<T>(string json, HttpResponseMessage response)
        {
            try
            {
                // DeserializeObject gives null for an empty body or the literal null; that is
                // thrown as a JsonException so the catch below reports it like broken JSON.
                return JsonConvert.DeserializeObject<T>(json) ?? throw new JsonSerializationException("The reply is empty.");
            }
            catch (JsonException e)
            {
                throw new GARVARENCoreException((int)response.StatusCode, $"{response.RequestMessage?.RequestUri?.AbsolutePath}: {e.Message}");
            }
        }
    }
}
