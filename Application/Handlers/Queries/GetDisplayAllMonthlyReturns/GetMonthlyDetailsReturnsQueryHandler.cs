/*
 * Returns one monthly return with its detail lines, chosen either by id or by agent, tax year and
 * month. Both paths start from the non-deleted returns the caller can see, so a UTIN in the user
 * context limits even an id lookup to that agent's rows. The header is read first, together with
 * its id, and a second query then loads the live detail lines for that id.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDisplayAllMonthlyReturns;

internal sealed class GetMonthlyDetailsReturnsQueryHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetMonthlyDetailsReturnsQueryHandler> logger)
    : IQueryHandler<GetMonthlyDetailsReturnsQuery, MonthlyReturnResponseDto>
{
    public async Task<ErrorOr<MonthlyReturnResponseDto>> Handle(GetMonthlyDetailsReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var ownUtin = userContext.Utin;
            var returns = employerMonthlyReturnsRepository.Get(x => x.IsDeleted == false && (string.IsNullOrEmpty(ownUtin) || x.TaxAgentUtin == ownUtin));
            // The return is named by its id, or else by agent, year and month.
            if (request.EmployerReturnsId is > 0)
            {
                // Any id above zero takes precedence, and Month, TaxYear and TaxAgentUtin are then
                // ignored; a null, zero or negative id goes to the other path.
                returns = returns.Where(x => x.EmployerMonthlyReturnsId == request.EmployerReturnsId);
            }
            else
            {
                var month = await MonthlyReturnLookup.FindMonthAsync(unitOfWork.Set<Months>(), request.Month, cancellationToken);
                if (month is null)
                {
                    return Errors.Common.Validation("Month", "Give the return's id, or its month by name or number.");
                }

                // The agent filter uses whatever MonthlyReturnLookup.AgentUtin returns for the
                // user context and the requested UTIN, applied on top of the visibility filter
                // above.
                var taxAgentUtin = MonthlyReturnLookup.AgentUtin(userContext, request.TaxAgentUtin);
                returns = returns.Where(x => x.TaxAgentUtin == taxAgentUtin && x.TaxYear == request.TaxYear && x.MonthId == month.MonthId);
            }

            // The id is projected next to the DTO because the detail query below needs it and the
            // DTO built here does not include it.
            var found = await returns.Select(x => new
            {
                x.EmployerMonthlyReturnsId,
                Return = new MonthlyReturnResponseDto
                {
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = x.TaxAgentName,
                    TaxYear = x.TaxYear,
                    Month = x.Month.MonthName,
                    TotalIncome = x.TotalIncome,
                    TotalTaxDeducted = x.TotalTaxDeducted
                }
            }).FirstOrDefaultAsync(cancellationToken);
            if (found is null)
            {
                return Errors.Common.NotFound("MonthlyReturn", "Monthly return not found.");
            }

            // Details are left out of the first projection and attached afterwards, ordered by
            // MonthlyReturnsId so lines come back in a stable order. A return with no live lines
            // gets an empty list.
            found.Return.Details = await unitOfWork.Set<EmployerMonthlyReturnDetails>()
                .Where(d => d.EmployerMonthlyReturnsId == found.EmployerMonthlyReturnsId && d.IsDeleted == false)
                .OrderBy(d => d.MonthlyReturnsId)
                .Select(MonthlyReturnLookup.DetailLine)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            return found.Return;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving monthly return {EmployerReturnsId} ({Month} {TaxYear})", request.EmployerReturnsId, request.Month, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
