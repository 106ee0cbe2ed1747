/*
 * Sets a payer's IsFinancialInstitution flag. The UTIN is required and the first user with it is
 * loaded. The flag is then overwritten with the request value and saved through Identity. The
 * stored value is echoed in Data, so the caller sees what was saved.
 */
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.UpdateIsFinancialInstitution;

internal sealed class UpdateIsFinancialInstitutionCommandHandler(UserManager<User> userManager, ILogger<UpdateIsFinancialInstitutionCommandHandler> logger)
    : ICommandHandler<UpdateIsFinancialInstitutionCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(UpdateIsFinancialInstitutionCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.PayerUtin))
        {
            return Errors.Common.Validation("Users.PayerUtinMissing", "The payer UTIN is required.");
        }

        try
        {
            var user = await userManager.Users.FirstOrDefaultAsync(u => u.PayerUtin == request.PayerUtin, cancellationToken);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", "No payer has this UTIN.");
            }

            // The value is written even when it already matches, so a repeated request still
            // succeeds.
            user.IsFinancialInstitution = request.IsFinancialInstitution;
            var updated = await userManager.UpdateAsync(user);
            if (!updated.Succeeded)
            {
                // Each Identity failure becomes a validation error with Identity's own code.
                return updated.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            return new MessageClass { StatusId = 1, Message = "Financial institution flag updated.", Data = user.IsFinancialInstitution };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while updating the financial institution flag of payer {PayerUtin}", request.PayerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
