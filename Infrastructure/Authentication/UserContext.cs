/*
 * Reads the current request user's id, email and UTIN from its claims; outside a request, or when
 * a claim is absent, each value is null.
 */
using System.Security.Claims;
using Application.Abstractions.Authentication.Custom;
using Microsoft.AspNetCore.Http;

namespace Infrastructure.Authentication;

public sealed class UserContext(IHttpContextAccessor httpContextAccessor) : IUserContext
{
    private ClaimsPrincipal User => httpContextAccessor.HttpContext?.User;

    public string UserId => User?.FindFirstValue(ClaimTypes.NameIdentifier);

    public string Email => User?.FindFirstValue(ClaimTypes.Email);

    public string Utin => User?.FindFirstValue(TokenProvider.UtinClaim);
}
