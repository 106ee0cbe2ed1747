/*
 * Finishes a password reset from the token that PasswordRecoveryCommandHandler mails. It decodes
 * the token into a user id and an Identity reset token and loads that user. ResetPasswordAsync
 * then checks the token and sets the new password. After success it stores the MustChangePassword
 * value from the request and returns the user's email.
 */
using System.Text;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.ResetPassword;

internal sealed class ResetPasswordCommandHandler(UserManager<User> userManager, ILogger<ResetPasswordCommandHandler> logger)
    : ICommandHandler<ResetPasswordCommand, MessageClass<string>>
{
    public async Task<ErrorOr<MessageClass<string>>> Handle(ResetPasswordCommand request, CancellationToken cancellationToken)
    {
        // One error value covers malformed tokens, unknown ids and tokens Identity rejects, so the
        // caller cannot tell them apart.
        var invalidToken = Errors.Common.Validation("Users.InvalidToken", "The verification token is invalid or has expired.");
        if (string.IsNullOrEmpty(request.NewPassword))
        {
            return Errors.Common.Validation("Users.PasswordMissing", "The new password is required.");
        }

        try
        {
            // The mailed token is base64url of "userId:resetToken".
            string[] parts;
            try
            {
                // Split with a count of 2 stops at the first colon. A null token decodes as an
                // empty string, which leaves one part.
                parts = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(request.VerificationToken ?? string.Empty)).Split(':', 2);
            }
            catch (FormatException)
            {
                return invalidToken;
            }

            // Fewer than two parts, such as a token with no colon, is treated like an unknown
            // user.
            var user = parts.Length == 2 ? await userManager.FindByIdAsync(parts[0]) : null;
            if (user is null)
            {
                return invalidToken;
            }

            var reset = await userManager.ResetPasswordAsync(user, parts[1], request.NewPassword);
            if (!reset.Succeeded)
            {
                // Identity's InvalidToken code maps to the shared invalid-token error. Other
                // failures, such as password rules, are returned one by one.
                return reset.Errors.Any(e => e.Code == nameof(IdentityErrorDescriber.InvalidToken))
                    ? invalidToken
                    : reset.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The flag is set from the request, true or false, whatever its earlier value.
            user.MustChangePassword = request.MustChangePassword;
            await userManager.UpdateAsync(user);
            return new MessageClass<string> { StatusId = 1, Message = "Password reset.", Data = user.Email };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while resetting a password");
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
