using System;
using Newtonsoft.Json;

namespace GARVAREN.Core.Models
{
    /// <summary>
    /// The access token of the signed-in user with its refresh token, as the token endpoint gives it and the cache keeps it.
    /// </summary>
    public class Authentication
    {
        [JsonProperty("access_token")]
        public string Token { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        /// <summary>Seconds the access token lives from TokenGenerationTime.</summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty("refresh_expires_in")]
        public int RefreshTokenExpiresIn { get; set; }
        [JsonProperty("user_id")]
        public string UserId { get; set; }
        /// <summary>UTC time the token was received.</summary>
        public DateTime TokenGenerationTime { get; set; }
        /// <summary>The sign-in code this token is (to be) made from.</summary>
        [JsonIgnore]
        public AuthCode AuthCode { get; set; }

        [JsonIgnore]
        public bool IsTokenExpired => TokenGenerationTime.AddSeconds(ExpiresIn) <= DateTime.UtcNow;
    }

    /// <summary>
    /// A sign-in code brought back by the browser or typed by the user.
    /// </summary>
    public class AuthCode
    {
        public string Code { get; set; }
    }
}
