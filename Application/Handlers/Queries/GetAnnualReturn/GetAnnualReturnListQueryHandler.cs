/*
 * Lists the annual employer returns filed for one tax year, limited to the user's own returns when
 * the user context has a UTIN. Matching rows are projected to EmployerReturnsDto inside the query,
 * then loaded, sorted by agent name in memory and wrapped as an IQueryable. Any failure is logged
 * and reported as a database error, including a year that fails to parse.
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

namespace Application.Handlers.Queries.GetAnnualReturn;

internal sealed class GetAnnualReturnListQueryHandler(
    IEmployerReturnRepository employerReturnRepository,
    IUserContext userContext,
    ILogger<GetAnnualReturnListQueryHandler> logger) : IQueryHandler<GetAnnualReturnListQuery, Response<IQueryable<EmployerReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerReturnsDto>>>> Handle(GetAnnualReturnListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Annual returns are filed for a past year, so an empty year means the previous one, as in the review list.
            int usedTaxYear = !string.IsNullOrEmpty(request.taxYear) ? int.Parse(request.taxYear) : DateTime.Now.Year - 1;
            // A user without a UTIN (staff) sees every employer's returns.
            var taxAgentUtin = userContext.Utin;
            var returns = await employerReturnRepository
                .Get(x => x.TaxYear == usedTaxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false
                    && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .Select(x => new EmployerReturnsDto
                {
                    Id = x.Id,
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = x.TaxAgentName,
                    TaxYear = x.TaxYear,
                    TotalAmount = x.TotalAmount,
                    ReturnFileName = x.ReturnFileName,
                    CreatedAt = x.CreatedAt
                })
                .ToListAsync(cancellationToken);

            // The sort runs after loading, in memory, using the current culture's string ordering.
            return new Response<IQueryable<EmployerReturnsDto>>(returns.OrderBy(x => x.TaxAgentName).AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the annual returns list for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
