/*
 * Issues a new client secret key to a payer found by UTIN. It stores 32 random bytes as hex in
 * SecretKey and saves the user through Identity. It then mails the key to the payer's address. The
 * key appears only in the mail, not in this response; the login handler later returns the stored
 * SecretKey.
 */
using System.Security.Cryptography;
using Application.Abstractions.Email;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.GetPassword;

internal sealed class GetPasswordCommandHandler(UserManager<User> userManager, IEmailService emailService, ILogger<GetPasswordCommandHandler> logger)
    : ICommandHandler<GetPasswordCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(GetPasswordCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.PayerUtin))
        {
            return Errors.Common.Validation("Users.PayerUtinMissing", "The payer UTIN is required.");
        }

        try
        {
            // The first user with a matching UTIN is taken. RegisterUserCommandHandler redraws a
            // UTIN until no user has it.
            var user = await userManager.Users.FirstOrDefaultAsync(u => u.PayerUtin == request.PayerUtin, cancellationToken);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", "No payer has this UTIN.");
            }

            // 32 bytes give 64 uppercase hex characters. Any earlier key is overwritten.
            user.SecretKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            var updated = await userManager.UpdateAsync(user);
            if (!updated.Succeeded)
            {
                return updated.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The mail goes out only after the update succeeds, so the key sent is the one stored.
            await emailService.SendEmailAsync(user.Email, "Your client secret key",
                $"Dear {user.FirstName},\r\n\r\nThe client secret key for payer {user.PayerUtin} is:\r\n{user.SecretKey}\r\n\r\nIt replaces any key sent before.");
            return new MessageClass { StatusId = 1, Message = "A new client secret key has been sent to the payer's email." };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while generating the client secret of payer {PayerUtin}", request.PayerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
