/*
 * Sign-up fields for a new individual user; the handler returns the new user id.
 */
using Application.Abstractions.Messaging;

namespace Application.Handlers.Commands.Users.Register;

public record RegisterUserCommand(string Email, string FirstName, string LastName, string Password) : ICommand<string>;
