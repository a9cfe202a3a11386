using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace ApplicationCore.Common.Utils
{
    /// <summary>
    /// Signed (HMAC-SHA256) JWTs that carry a caller's AuthData. A token is valid for
    /// tokenDuration minutes, and may be refreshed for tokenRefreshDuration minutes after issue.
    /// </summary>
    public static class JwtUtils
    {
        public static string GenerateJwtToken(AuthData claims, string secretKey, int tokenDuration, int tokenRefreshDuration)
        {
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(
                claims: new[]
                {
                    new System.Security.Claims.Claim("auth", JsonConvert.SerializeObject(claims)),
                    new System.Security.Claims.Claim("refresh_until", new DateTimeOffset(now.AddMinutes(tokenRefreshDuration)).ToUnixTimeSeconds().ToString())
                },
                expires: now.AddMinutes(tokenDuration),
                signingCredentials: new SigningCredentials(Key(secretKey), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// The AuthData of a token signed with the key, or null. An expired token is still taken
        /// for a refresh until its refresh time.
        /// </summary>
        public static AuthData ValidateJwtToken(string token, string secretKey, bool refresh = false)
        {
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = !refresh,
                    ClockSkew = TimeSpan.Zero,
                    IssuerSigningKey = Key(secretKey)
                }, out var validated);
                var jwt = (JwtSecurityToken)validated;
                if (refresh && DateTimeOffset.UtcNow.ToUnixTimeSeconds() > long.Parse(jwt.Claims.First(c => c.Type == "refresh_until").Value))
                    return null;
                return JsonConvert.DeserializeObject<AuthData>(jwt.Claims.First(c => c.Type == "auth").Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static SymmetricSecurityKey Key(string secretKey) => new(Encoding.UTF8.GetBytes(secretKey));
    }
}
