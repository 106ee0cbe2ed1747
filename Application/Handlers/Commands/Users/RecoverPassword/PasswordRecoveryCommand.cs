/*
 * Names by email the account whose password is to be recovered.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.RecoverPassword;

public record PasswordRecoveryCommand(string Email) : ICommand<MessageClass>;
