/*
 * Lists every annual return of one tax year, sorted by agent name, and marks those filed after
 * that year's deadline. The year and deadline come from AnnualReturnDeadline. A caller whose user
 * context has a UTIN sees only its own returns.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AnnualReturnsSubmittedLate;

internal sealed class GetAnnualReturnsSubmittedLateQueryHandler(
    IEmployerReturnRepository employerReturnRepository,
    IUnitOfWork unitOfWork,
    IUserContext userContext,
    ILogger<GetAnnualReturnsSubmittedLateQueryHandler> logger) : IQueryHandler<GetAnnualReturnsSubmittedLateQuery, Response<IQueryable<AnnualReturnsSubmittedReviewDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<AnnualReturnsSubmittedReviewDto>>>> Handle(GetAnnualReturnsSubmittedLateQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var (usedTaxYear, finalDate) = await AnnualReturnDeadline.FinalDateAsync(unitOfWork, request.taxYear, cancellationToken);
            var taxAgentUtin = userContext.Utin;
            // An empty UTIN in the user context drops the agent filter, so such users see every
            // agent's returns for the year.
            var returns = await employerReturnRepository
                .Get(x => x.TaxYear == usedTaxYear && x.IsDeleted == false
                    && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // Every return is kept, not just late ones. IsLateFine compares only the calendar date
            // of CreatedAt, so a return created on the deadline day is on time and one created the
            // next day is late.
            var result = returns.OrderBy(x => x.TaxAgentName).Select(x => new AnnualReturnsSubmittedReviewDto
            {
                EmployerReturnsId = x.Id,
                TaxAgentUtin = x.TaxAgentUtin,
                TaxAgentName = x.TaxAgentName,
                TaxYear = x.TaxYear,
                SubmittedOn = x.CreatedAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                IsLateFine = x.CreatedAt.Date > finalDate
            }).ToList();

            return new Response<IQueryable<AnnualReturnsSubmittedReviewDto>>(result.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving late annual returns for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
