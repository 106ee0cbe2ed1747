/*
 * Returns a login result: token, expiry, user name, profile and menu permissions. The refresh
 * token, its expiry and the secret key are marked JsonIgnore, so System.Text.Json leaves them out
 * of serialized output while the server can still read them.
 */
using System.Text.Json.Serialization;
using Domain.Application.Dtos;

namespace Domain.Models
{
    public class UserLoginResponse
    {
        public string Token { get; set; }
        public DateTime ExpiresAt { get; set; }
        public string UserName { get; set; }


        [JsonIgnore]
        public string RefreshToken { get; set; } = string.Empty;

        [JsonIgnore]
        public DateTime RefreshTokenExpiresAt { get; set; }

        [JsonIgnore]
        public string SecretKey { get; set; } = string.Empty;

        public UserProfile User { get; set; }

        public List<MenuSetup> Permissions { get; set; } = new();

    }
}
