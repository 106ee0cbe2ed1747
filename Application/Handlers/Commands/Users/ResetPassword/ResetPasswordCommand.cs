/*
 * Reset input: the mailed verification token, the new password, and the MustChangePassword value
 * to store afterwards.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.ResetPassword;

public record ResetPasswordCommand(string VerificationToken, string NewPassword, bool MustChangePassword, bool AdminRequest) : ICommand<MessageClass<string>>;
