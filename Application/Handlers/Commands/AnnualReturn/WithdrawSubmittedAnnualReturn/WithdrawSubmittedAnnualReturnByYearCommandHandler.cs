/*
 * Withdraws a payer's annual return for a tax year by marking rows deleted rather than removing
 * them. It finds every undeleted annual header for the UTIN and year, loads all lines and
 * supporting documents linked to those headers, sets IsDeleted on each and saves once, so the
 * flags land together. Once withdrawn, the year no longer blocks a new stage 2 annual import.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Domain.Application.Entities;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.WithdrawSubmittedAnnualReturn;

internal sealed class WithdrawSubmittedAnnualReturnByYearCommandHandler(
    IUnitOfWork unitOfWork,
    IEmployerReturnRepository employerReturnRepository,
    IUserContext userContext,
    ILogger<WithdrawSubmittedAnnualReturnByYearCommandHandler> logger) : ICommandHandler<WithdrawSubmittedAnnualReturnByYearCommand, string>
{
    public async Task<ErrorOr<string>> Handle(WithdrawSubmittedAnnualReturnByYearCommand request, CancellationToken cancellationToken)
    {
        // A payer withdraws their own return; an admin has no UTIN and names the payer.
        var agentUtin = string.IsNullOrEmpty(userContext.Utin) ? request.TaxAgentUtin : userContext.Utin;
        // Checked outside the try, so missing input returns a validation error without a query.
        if (string.IsNullOrEmpty(agentUtin) || request.TaxYear is null)
        {
            return Errors.Common.Validation("AnnualReturn.Withdraw", "Tax agent UTIN and tax year are required.");
        }

        try
        {
            var headers = await employerReturnRepository
                .Get(x => x.TaxAgentUtin == agentUtin && x.TaxYear == request.TaxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false)
                .ToListAsync(cancellationToken);
            if (headers.Count == 0)
            {
                return Errors.Common.NotFound("AnnualReturn.NotFound", $"No annual return filed for {request.TaxYear}.");
            }

            // Ids are cast to long? so Contains compares with the nullable EmployerReturnsId.
            var ids = headers.Select(x => (long?)x.Id).ToList();
            // Lines and documents are matched by header id only, so any already marked deleted are
            // marked again and counted in the message.
            var lines = await unitOfWork.Set<EmployerAnnualReturns>().Where(x => ids.Contains(x.EmployerReturnsId)).ToListAsync(cancellationToken);
            var documents = await unitOfWork.Set<EmployerSupportDoc>().Where(x => ids.Contains(x.EmployerReturnsId)).ToListAsync(cancellationToken);
            headers.ForEach(x => x.IsDeleted = true);
            lines.ForEach(x => x.IsDeleted = true);
            documents.ForEach(x => x.IsDeleted = true);
            await unitOfWork.SaveChangesAsync(cancellationToken);

            return $"Annual return for {request.TaxYear} withdrawn: {lines.Count} lines and {documents.Count} documents.";
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while withdrawing the annual return for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
