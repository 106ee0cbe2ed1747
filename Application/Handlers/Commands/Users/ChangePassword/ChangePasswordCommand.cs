/*
 * Asks to change the signed-in user's password from CurrentPassword to NewPassword.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.ChangePassword;

public record ChangePasswordCommand(string CurrentPassword, string NewPassword) : ICommand<MessageClass>;
