/*
 * Builds a signed token and its expiry time for a user and roles.
 */
using Domain.Application.Entities.Users;

namespace Application.Abstractions.Authentication;

public interface ITokenProvider
{
    (string Token, DateTime ExpiresAt) Create(User user, IList<string> roles);
}
