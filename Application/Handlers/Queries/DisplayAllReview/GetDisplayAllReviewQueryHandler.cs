/*
 * Lists the employee lines of filed annual returns for a tax year, ordered by employer UTIN then
 * surname, and projected through AnnualReturnLines.ToDto. The lines are loaded first and then
 * wrapped as an in-memory IQueryable, so callers query the loaded list and not the database. A
 * non-numeric year is a validation error. Other failures are logged and reported as a database
 * error.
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

namespace Application.Handlers.Queries.DisplayAllReview;

internal sealed class GetDisplayAllReviewQueryHandler(
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IUserContext userContext,
    ILogger<GetDisplayAllReviewQueryHandler> logger) : IQueryHandler<GetDisplayAllReviewQuery, Response<IQueryable<EmployerAnnualReturnsResponseDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerAnnualReturnsResponseDto>>>> Handle(GetDisplayAllReviewQuery request, CancellationToken cancellationToken)
    {
        // An empty year means the previous calendar year, as the other annual reviews take it.
        var taxYear = string.IsNullOrEmpty(request.taxYear) ? DateTime.Now.Year - 1 : int.TryParse(request.taxYear, out var year) ? year : (int?)null;
        if (taxYear is null)
        {
            return Errors.Common.Validation("AnnualReturn.TaxYear", "Tax year must be a number.");
        }

        try
        {
            // A payer reviews only their own lines; staff without a UTIN see every employer's, or the one named.
            var taxAgentUtin = string.IsNullOrEmpty(userContext.Utin) ? request.taxAgentUtin : userContext.Utin;
            // Only lines linked to an employer return and not deleted are listed. An empty agent
            // UTIN removes the employer filter entirely.
            var lines = await employerAnnualReturnsRepository
                .Get(x => x.TaxYear == taxYear && x.EmployerReturnsId != null && x.IsDeleted == false
                    && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .OrderBy(x => x.TaxAgentUtin).ThenBy(x => x.Surname)
                .Select(AnnualReturnLines.ToDto)
                .ToListAsync(cancellationToken);

            return new Response<IQueryable<EmployerAnnualReturnsResponseDto>>(lines.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the annual review lines for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
