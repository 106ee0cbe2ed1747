/*
 * Counts and sums the non-deleted annual-type employer returns per tax year. The totals are
 * limited to the caller's own returns when the user context has a UTIN, and the years are listed
 * newest first.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AnnualReturnsSummary;

internal sealed class GetAllAnnualReturnsSummaryQueryHandler(
    IEmployerReturnRepository employerReturnRepository,
    IUserContext userContext,
    ILogger<GetAllAnnualReturnsSummaryQueryHandler> logger) : IQueryHandler<GetAllAnnualReturnsSummaryQuery, Response<IQueryable<AnnualReturnsSummaryDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<AnnualReturnsSummaryDto>>>> Handle(GetAllAnnualReturnsSummaryQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var taxAgentUtin = userContext.Utin;
            var summary = await employerReturnRepository
                .Get(x => x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false
                    && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .GroupBy(x => x.TaxYear)
                .Select(g => new AnnualReturnsSummaryDto
                {
                    TaxYear = g.Key,
                    ReturnCount = g.Count(),
                    TotalAmount = g.Sum(x => x.TotalAmount ?? 0)
                })
                .ToListAsync(cancellationToken);

            // Grouping runs in the database, while the descending year sort happens on the loaded
            // list.
            return new Response<IQueryable<AnnualReturnsSummaryDto>>(summary.OrderByDescending(x => x.TaxYear).AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the annual returns summary");
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
