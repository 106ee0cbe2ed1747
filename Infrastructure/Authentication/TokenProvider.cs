/*
 * Issues signed JWTs for a user. It builds claims for id, email, UTIN and each role, signs them
 * with an HMAC-SHA256 key from configuration, and returns the token with its expiry. UserContext
 * reads the same utin claim back on later requests.
 */
using System.Security.Claims;
using System.Text;
using Application.Abstractions.Authentication;
using Domain.Application.Entities.Users;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Infrastructure.Authentication;

public sealed class TokenProvider(IConfiguration configuration) : ITokenProvider
{
    /// <summary>
    /// Shared with UserContext, which looks the claim up by this name.
    /// </summary>
    public const string UtinClaim = "utin";

    public (string Token, DateTime ExpiresAt) Create(User user, IList<string> roles)
    {
        // A missing Jwt:ExpiryMinutes reads as 0, giving a token that expires at once under zero
        // clock skew; a value of 60 gives now plus one hour.
        var expiresAt = DateTime.UtcNow.AddMinutes(configuration.GetValue<int>("Jwt:ExpiryMinutes"));
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Email, user.Email),
            new(UtinClaim, user.PayerUtin ?? string.Empty)
        };
        // Each role becomes its own role claim, so a role check can match any of them.
        claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));
        // These key bytes must match the ones the bearer validation in DependencyInjection builds
        // from the same setting, or issued tokens fail validation.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]));
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Expires = expiresAt,
            Issuer = configuration["Jwt:Issuer"],
            Audience = configuration["Jwt:Audience"],
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
        });
        return (token, expiresAt);
    }
}
