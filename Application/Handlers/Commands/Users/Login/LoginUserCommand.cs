/*
 * Sign-in input, plus UserRequest, a plain email and password pair.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.Login;

public record LoginUserCommand(string Email, string Password, bool RememberMe) : ICommand<MessageClass>;

public sealed record UserRequest(string Email, string Password);
