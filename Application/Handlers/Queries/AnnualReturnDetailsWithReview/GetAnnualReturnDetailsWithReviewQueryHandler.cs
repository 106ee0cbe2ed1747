/*
 * Reads non-deleted annual return rows for the requested tax year, scoped to the caller's tax
 * agent UTIN when one is set, orders them by surname and projects them to response DTOs. Any
 * exception, cancellation included, is logged and returned as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AnnualReturnDetailsWithReview;

internal sealed class GetAnnualReturnDetailsWithReviewQueryHandler(
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IUserContext userContext,
    ILogger<GetAnnualReturnDetailsWithReviewQueryHandler> logger) : IQueryHandler<GetAnnualReturnDetailsWithReviewQuery, Response<IQueryable<EmployerAnnualReturnsResponseDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerAnnualReturnsResponseDto>>>> Handle(GetAnnualReturnDetailsWithReviewQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // A null or empty UTIN switches the agent filter off, so such a caller gets every
            // agent's returns for the year.
            var taxAgentUtin = userContext.Utin;
            var lines = await employerAnnualReturnsRepository
                .Get(x => x.TaxYear == request.taxYear && x.IsDeleted == false
                    && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .OrderBy(x => x.Surname)
                .Select(AnnualReturnLines.ToDto)
                .ToListAsync(cancellationToken);

            // The rows are already loaded into a list, so any further querying on this IQueryable
            // runs in memory.
            return new Response<IQueryable<EmployerAnnualReturnsResponseDto>>(lines.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving annual return lines for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
