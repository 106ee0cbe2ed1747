/*
 * Builds the detail of one agent's Form A return for a year. It resolves the agent UTIN and gets
 * the Form A rows this user may see from FormAReturnScope.VisibleReturnsAsync. It filters those
 * rows to that agent and year and totals their income and tax payable. The rows are returned with
 * the totals, sorted by surname and then other names. Missing input is a validation error, no rows
 * is NotFound, and errors from the visibility scope pass straight through.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Handlers.Queries.AllFormAReturn;
using Application.Models.FormA;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.FormAReturnDetail;

internal sealed class GetFormAReturnDetailQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository,
    IUserRespository userRepository, IUserContext userContext, ILogger<GetFormAReturnDetailQueryHandler> logger)
    : IQueryHandler<GetFormAReturnDetailQuery, FormAReturnDetailDto>
{
    public async Task<ErrorOr<FormAReturnDetailDto>> Handle(GetFormAReturnDetailQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // An agent may leave out its own UTIN; staff name the agent.
            var taxAgentUtin = string.IsNullOrEmpty(request.TaxAgentUtin) ? userContext.Utin : request.TaxAgentUtin;
            // Both the UTIN after the fallback and the year must be non-empty. The year is then
            // matched as text against Year, with no parsing.
            if (string.IsNullOrEmpty(taxAgentUtin) || string.IsNullOrEmpty(request.TaxYear))
            {
                return Errors.Common.Validation("FormA.Detail", "Tax agent UTIN and tax year are required.");
            }

            // Visibility is decided before filtering, so a named agent whose rows this user may
            // not see produces NotFound below rather than their lines.
            var returns = await FormAReturnScope.VisibleReturnsAsync(employerFormAReturnsRepository, userRepository, userContext);
            if (returns.IsError)
            {
                return returns.Errors;
            }

            var lines = await returns.Value.AsNoTracking()
                .Where(x => x.TaxAgentUtin == taxAgentUtin && x.Year == request.TaxYear)
                .OrderBy(x => x.Surname).ThenBy(x => x.Othernames)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            if (lines.Count == 0)
            {
                return Errors.Common.NotFound("FormA.Detail", $"No Form A return of {taxAgentUtin} for {request.TaxYear}.");
            }

            // TaxAgentName comes from the first row in surname order. Null amounts count as 0, so
            // rows with income 100, null and 50 total 150.
            return new FormAReturnDetailDto
            {
                TaxAgentUtin = taxAgentUtin,
                TaxAgentName = lines[0].TaxAgentName,
                Year = request.TaxYear,
                TotalIncome = lines.Sum(x => x.TotalIncome ?? 0),
                TotalTaxPayable = lines.Sum(x => x.TaxPayable ?? 0),
                Lines = lines
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the Form A return of {TaxAgentUtin} for Tax Year: {TaxYear}", request.TaxAgentUtin, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
