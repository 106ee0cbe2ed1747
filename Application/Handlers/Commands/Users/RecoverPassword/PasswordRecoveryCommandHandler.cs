/*
 * Starts a password reset. It finds the account by email, asks Identity for a reset token, joins
 * the user id and that token into one verification token and mails it. ResetPasswordCommandHandler
 * takes the same token back, splits it at the first colon and completes the reset.
 */
using System.Text;
using Application.Abstractions.Email;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.RecoverPassword;

internal sealed class PasswordRecoveryCommandHandler(UserManager<User> userManager, IEmailService emailService, ILogger<PasswordRecoveryCommandHandler> logger)
    : ICommandHandler<PasswordRecoveryCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(PasswordRecoveryCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
        {
            return Errors.Common.Validation("Users.EmailMissing", "Email is required.");
        }

        try
        {
            var user = await userManager.FindByEmailAsync(request.Email);
            if (user is null)
            {
                // An unknown email is reported as NotFound rather than answered as a success.
                return Errors.Common.NotFound("Users.NotFound", "No account uses this email.");
            }

            // The reset request carries only this token, so it names the user as well.
            var resetToken = await userManager.GeneratePasswordResetTokenAsync(user);
            // Base64url uses no "+", "/" or "=", so the token can sit in a URL unchanged. For
            // example, six UTF-8 bytes become eight characters.
            var verificationToken = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes($"{user.Id}:{resetToken}"));
            await emailService.SendEmailAsync(user.Email, "Password recovery",
                $"Dear {user.FirstName},\r\n\r\nUse this token to reset your password.\r\nVerification token: {verificationToken}\r\n\r\nIf you did not ask for it, ignore this mail.");
            // The response carries no token; only the mail does.
            return new MessageClass { StatusId = 1, Message = "A verification token has been sent to your email." };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while recovering the password of {Email}", request.Email);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
