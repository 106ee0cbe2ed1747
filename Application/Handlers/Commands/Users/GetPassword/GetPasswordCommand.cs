/*
 * Names by UTIN the payer whose client secret key is to be replaced.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.GetPassword;

public record GetPasswordCommand(string PayerUtin) : ICommand<MessageClass>;
