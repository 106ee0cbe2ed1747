/*
 * Exposes the signed-in caller's user id, email and UTIN.
 */
namespace Application.Abstractions.Authentication.Custom;

public interface IUserContext
{
    string UserId { get; }

    string Email { get; }

    string Utin { get; }
}
