/*
 * Pairs a user id with its ASP.NET Core Identity roles, both set only at initialization.
 */
using Microsoft.AspNetCore.Identity;

namespace Domain.Models;

public sealed class UserRolesResponse
{
    public string UserId { get; init; } = string.Empty;

    public List<IdentityRole> Roles { get; init; } = new();
}
