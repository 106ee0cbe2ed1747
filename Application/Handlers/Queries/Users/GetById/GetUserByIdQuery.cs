/*
 * Asks for one user by Guid id and defines the UserResponse it returns: id, email, names, payer
 * UTIN and phone number.
 */
using Application.Abstractions.Messaging;

namespace Application.Handlers.Queries.Users.GetById;

public record GetUserByIdQuery(Guid UserId) : IQuery<UserResponse>;

public class UserResponse
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PayerUtin { get; set; }
    public string PhoneNumber { get; set; }
}
