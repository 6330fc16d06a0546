using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GARVAREN.Core.Exceptions;
using GARVAREN.Core.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Services;

namespace GARVAREN.Service.Helper
{
    /// <summary>
    /// Browser sign-in with a one-time code, the access token and its refresh, and the token cache that survives a restart
    /// (in memory, and the file auth-token.json under ApiSettings.DataFolder).
    /// </summary>
    public static class AuthTokenHelper
    {
        /// <summary>
        /// The token in memory. It is null until a token is received, read from disk by
        /// GetAuthToken or set, and null again after Logout.
        /// </summary>
        private static Authentication _current;
        /// <summary>
        /// Only the newest sign-in listener is held; closing it ends that listener's wait through
        /// the filter in WaitForCode.
        /// </summary>
        private static HttpListener _listener;

        /// <summary>
        /// Raised with the sign-in code that the browser brings back to the loopback redirect, on the synchronization
        /// context that called IntiateTokenRequest (the UI thread).
        /// </summary>
        public static event Action<string> AuthCodeReceived;

        /// <summary>
        /// Opens the sign-in page; tests replace it to follow the page themselves.
        /// </summary>
        public static Action<string> OpenBrowser { get; set; } = url => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        private static string CacheFile => Path.Combine(ApiSettings.DataFolder, "auth-token.json");

        /// <summary>
        /// Listens on a free 127.0.0.1 port for the sign-in redirect and opens the sign-in page in the browser.
        /// </summary>
        public static void IntiateTokenRequest()
        {
            // Captured first so AuthCodeReceived is later raised on the calling thread's context;
            // it is null on a thread without one.
            var context = SynchronizationContext.Current;
            // Closing an earlier listener makes its pending wait throw, and WaitForCode ignores
            // that because the listener no longer listens.
            _listener?.Close();
            // Port 0 lets the system pick a free port; the probe only learns the number and is
            // stopped so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var redirect = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/callback/";
            probe.Stop();
            var listener = _listener = new HttpListener();
            listener.Prefixes.Add(redirect);
            listener.Start();
            // 32 hex digits in the "N" format, sent with the sign-in request and expected back
            // unchanged.
            var state = Guid.NewGuid().ToString("N");
            // Not awaited, so the browser opens at once while the wait runs alongside.
            _ = WaitForCode(listener, context, state);
            OpenBrowser($"{ApiSettings.BaseUrl}/oauth/authorize?redirect_uri={Uri.EscapeDataString(redirect)}&state={state}");
        }

        private static async Task WaitForCode(HttpListener listener, SynchronizationContext context, string state)
        {
            try
            {
                string code = null;
                // A request without a matching state or without a code is answered, and the wait
                // goes on.
                while (string.IsNullOrEmpty(code))
                {
                    var call = await listener.GetContextAsync().ConfigureAwait(false);
                    // only the code of the sign-in this request started, not one sent here by another page or process
                    code = call.Request.QueryString["state"] == state ? call.Request.QueryString["code"] : null;
                    var page = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(code) ? "No sign-in code."
                        : "<html><body>Signed in. You can close this window and return to GARVAREN.</body></html>");
                    call.Response.ContentType = "text/html; charset=utf-8";
                    try
                    {
                        call.Response.OutputStream.Write(page, 0, page.Length);
                        call.Response.Close();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is IOException)
                    {
                        // the browser left before the page was written; the code it brought still holds
                        call.Response.Abort();
                    }
                }
                // Closed before the code is raised, so no later redirect is answered.
                listener.Close();
                if (context != null)
                {
                    context.Post(_ => AuthCodeReceived?.Invoke(code), null);
                }
                else
                {
                    AuthCodeReceived?.Invoke(code);
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
                // closed by a newer sign-in request or by Logout
            }
        }

        /// <summary>
        /// The sign-in code (from the redirect, or typed and trimmed by the user) as the start of an Authentication.
        /// </summary>
        public static Task<Authentication> GetAuthTokenFromCode(string code)
        {
            return Task.FromResult(new Authentication { AuthCode = new AuthCode { Code = code } });
        }

        /// <summary>
        /// Exchanges the sign-in code for tokens and keeps them. A refused code throws GARVARENCoreException with the API's code.
        /// </summary>
        public static Task<Authentication> GenerateAuthToken(string code)
        {
            // A null code is sent as empty, and the server's refusal then throws.
            return RequestToken(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code ?? string.Empty });
        }

        /// <summary>
        /// Renews the tokens. A refused refresh token clears the cache and throws ForceLogoutException.
        /// </summary>
        public static async Task<Authentication> GenerateTokenFromRefreshToken(string refreshToken)
        {
            try
            {
                return await RequestToken(new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken ?? string.Empty })
                    .ConfigureAwait(false);
            }
            catch (GARVARENCoreException e)
            {
                // A refused refresh token is forgotten first, so it is not tried again after a
                // restart.
                Logout();
                throw new ForceLogoutException(e.Message);
            }
        }

        /// <summary>
        /// The current token, renewed first when it has expired. Without a token throws GARVARENCoreException.
        /// </summary>
        public static async Task<Authentication> GetAuthToken()
        {
            var token = RetrieveAuthTokenFromCache() ?? throw new GARVARENCoreException(4010, "Not signed in.");
            if (token.IsTokenExpired)
            {
                // A 5xx answer or no connection throws without clearing the tokens.
                token = await GenerateTokenFromRefreshToken(token.RefreshToken).ConfigureAwait(false);
            }
            // A token read from disk is kept in memory from here on.
            return _current = token;
        }

        /// <summary>Whether a token is held in memory.</summary>
        public static bool IsAuthTokenAvailableInCache()
        {
            return _current?.Token != null;
        }

        /// <summary>Whether a token is kept on disk from an earlier run.</summary>
        public static bool IsAuthTokenAvailableInRegCache()
        {
            return JsonStore.Read<Authentication>(CacheFile)?.Token != null;
        }

        /// <summary>The token in memory, else the one on disk, else null.</summary>
        public static Authentication RetrieveAuthTokenFromCache()
        {
            return _current ?? JsonStore.Read<Authentication>(CacheFile);
        }

        /// <summary>
        /// Sets the token in memory only; the file is left as it is.
        /// </summary>
        public static void SetRetrievedTokenToAuthenticationManager(Authentication authentication)
        {
            _current = authentication;
        }

        /// <summary>Forgets the tokens, in memory and on disk, and stops waiting for a sign-in code.</summary>
        public static void Logout()
        {
            _current = null;
            _listener?.Close();
            if (File.Exists(CacheFile))
            {
                File.Delete(CacheFile);
            }
        }

        private static async Task<Authentication> RequestToken(Dictionary<string, string> form)
        {
            using (var response = await ApiClient.Http.PostAsync(ApiSettings.BaseUrl + "/oauth/token", new FormUrlEncodedContent(form)).ConfigureAwait(false))
            {
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // This is checked before the refusal branch. A 5xx must not reach
                // GenerateTokenFromRefreshToken as a GARVARENCoreException, which would sign the
                // user out.
                if ((int)response.StatusCode >= 500)
                {
                    // the server failed and refused nothing: as when it can't be reached, the tokens are kept
                    throw new HttpRequestException($"/oauth/token: {(int)response.StatusCode} {response.ReasonPhrase}");
                }
                if (!response.IsSuccessStatusCode)
                {
                    // An error body without a header falls back to the HTTP status code and
                    // reason.
                    var header = ApiClient.Parse<ApiReply>(json, response).header;
                    throw new GARVARENCoreException(header?.response_code ?? (int)response.StatusCode, header?.message ?? response.ReasonPhrase);
                }
                var token = ApiClient.Parse<Authentication>(json, response);
                // Stamped on receipt in UTC and written with the token, so the time survives a
                // restart.
                token.TokenGenerationTime = DateTime.UtcNow;
                JsonStore.Write(CacheFile, token);
                return _current = token;
            }
        }
    }
}
