/*
 * Updates a payer's first name, last name and phone number. The user is found by UTIN. Each field
 * is replaced only when the request gives a non-null value, and the user is saved through
 * Identity. Identity errors come back as validation errors and exceptions as a generic
 * infrastructure error.
 */
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.UpdateViewPayerInfo;

internal sealed class UpdateViewPayerInfoCommandHandler(UserManager<User> userManager, ILogger<UpdateViewPayerInfoCommandHandler> logger)
    : ICommandHandler<UpdateViewPayerInfoCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(UpdateViewPayerInfoCommand request, CancellationToken cancellationToken)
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

            // A field left out of the body keeps its stored value.
            user.FirstName = request.FirstName ?? user.FirstName;
            // The ?? operator tests only for null, so an empty string does replace a value. For
            // example, FirstName "" with LastName null clears the first name and keeps the last
            // name.
            user.LastName = request.LastName ?? user.LastName;
            user.PhoneNumber = request.PhoneNumber ?? user.PhoneNumber;
            var updated = await userManager.UpdateAsync(user);
            if (!updated.Succeeded)
            {
                return updated.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The response carries no data, so a caller that needs the new values must read them
            // again.
            return new MessageClass { StatusId = 1, Message = "Payer information updated." };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while updating the information of payer {PayerUtin}", request.PayerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
