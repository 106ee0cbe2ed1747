/*
 * Lists the undeleted annual return lines of one tax agent that belong to a filed return, meaning
 * EmployerReturnsId is set. Lines are sorted by surname, then other names, and projected with
 * AnnualReturnLines.ToDto inside the query. The result is wrapped as an in-memory IQueryable. A
 * missing UTIN is a validation error, and exceptions are logged and returned as a database error.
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

namespace Application.Handlers.Queries.SearchStaffInReturns;

internal sealed class GetSearchStaffInReturnsQueryHandler(
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IUserContext userContext,
    ILogger<GetSearchStaffInReturnsQueryHandler> logger) : IQueryHandler<GetSearchStaffInReturnsQuery, Response<IQueryable<EmployerAnnualReturnsResponseDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerAnnualReturnsResponseDto>>>> Handle(GetSearchStaffInReturnsQuery request, CancellationToken cancellationToken)
    {
        // The caller's own UTIN wins over the request's. For example, context "A1" with request
        // "B2" searches "A1". An empty context with request "B2" searches "B2".
        var taxAgentUtin = string.IsNullOrEmpty(userContext.Utin) ? request.taxAgentUtin : userContext.Utin;
        if (string.IsNullOrEmpty(taxAgentUtin))
        {
            return Errors.Common.Validation("AnnualReturn.TaxAgentUtin", "Tax agent UTIN is required.");
        }

        try
        {
            // Without a year the staff of every year's return are searched.
            var lines = await employerAnnualReturnsRepository
                .Get(x => x.TaxAgentUtin == taxAgentUtin && x.EmployerReturnsId != null && x.IsDeleted == false && (request.taxYear == null || x.TaxYear == request.taxYear))
                .OrderBy(x => x.Surname).ThenBy(x => x.Othernames)
                .Select(AnnualReturnLines.ToDto)
                .ToListAsync(cancellationToken);

            return new Response<IQueryable<EmployerAnnualReturnsResponseDto>>(lines.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while searching staff in the annual returns of {TaxAgentUtin}", taxAgentUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
