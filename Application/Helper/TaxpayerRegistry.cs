/*
 * Handles the approval path for self-registered payers and tax agents. CheckPendingAsync confirms
 * the user holds the expected role and is not yet activated. RegisterAsync then creates the
 * registry rows and activates the account, while DisapproveAsync records a reason and emails the
 * user.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Email;
using Domain.Application.Entities.Users;
using Domain.External.Entities;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using SharedKernel;

namespace Application.Helper;

public static class TaxpayerRegistry
{
    public const int IndividualType = 1;
    public const int TaxAgentType = 2;

    /// <summary>
    /// Returns null when the registration can go ahead, NotFound for a missing user or one outside
    /// the role, and Conflict once the account is activated.
    /// </summary>
    public static async Task<Error?> CheckPendingAsync(UserManager<User> userManager, User user, string role)
    {
        if (user is null || !await userManager.IsInRoleAsync(user, role))
        {
            return Errors.Common.NotFound("Registration", "Registration not found");
        }

        return user.IsAccountActivated ? Errors.Common.Conflict("Registration", "The registration has already been approved") : null;
    }

    // Writes the payer into the registry tables under a new reference number, which also becomes the
    // payer's UTIN when none is held, and activates the account.
    public static async Task<string> RegisterAsync(IUnitOfWork unitOfWork, User user, string phoneNumber, bool taxAgent, CancellationToken cancellationToken)
    {
        var prefix = taxAgent ? "TA" : "IN";
        // References are numbered per prefix from the count of existing ones: with 41 references
        // starting TA, the next agent gets TA00000042.
        var count = await unitOfWork.Set<Taxpayer>().CountAsync(x => x.TaxPayerReferenceNumber.StartsWith(prefix), cancellationToken);
        var reference = $"{prefix}{count + 1:D8}";
        var address = new Address { TaxPayerReferenceNumber = reference, City = user.StateName };
        unitOfWork.Set<Taxpayer>().Add(new Taxpayer
        {
            TaxPayerReferenceNumber = reference,
            TaxPayerName = $"{user.FirstName} {user.LastName}".Trim(),
            Email = user.Email,
            TaxPayerTypeId = taxAgent ? TaxAgentType : IndividualType,
            DateRegistered = DateTime.UtcNow
        });
        unitOfWork.Set<Address>().Add(address);
        unitOfWork.Set<Telephone>().Add(new Telephone { TaxPayerReferenceNumber = reference, PhoneNumber = phoneNumber });
        // This first save stores the address, so its AddressID is available before the contact row
        // points at it.
        await unitOfWork.SaveChangesAsync(cancellationToken);

        unitOfWork.Set<Individualcontact>().Add(new Individualcontact { AddressID = address.AddressID, TaxPayerReferenceNumber = reference });
        if (taxAgent)
        {
            user.TaxAgentReferenceNo = reference;
        }
        else
        {
            user.TaxPayerReferenceNo = reference;
        }

        // An existing UTIN is kept, a phone number already held is not overwritten, and any
        // earlier disapproval reason is cleared.
        user.PayerUtin = string.IsNullOrEmpty(user.PayerUtin) ? reference : user.PayerUtin;
        user.PhoneNumber ??= phoneNumber;
        user.IsAccountActivated = true;
        user.DisapprovalReason = null;
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return reference;
    }

    public static async Task DisapproveAsync(IUnitOfWork unitOfWork, IEmailService emailService, User user, string reason, string registration, CancellationToken cancellationToken)
    {
        // The reason is trimmed and saved before the email is sent, so it is stored even if
        // sending fails. A null reason throws here.
        user.DisapprovalReason = reason.Trim();
        await unitOfWork.SaveChangesAsync(cancellationToken);
        await emailService.SendEmailAsync(user.Email, "Registration disapproved",
            $"Dear {user.FirstName}, your registration as {registration} has not been approved. Reason: {user.DisapprovalReason}");
    }
}
