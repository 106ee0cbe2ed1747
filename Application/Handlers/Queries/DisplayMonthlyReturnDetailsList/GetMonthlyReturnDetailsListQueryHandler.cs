/*
 * Lists the detail lines of one monthly return. It resolves the agent UTIN through
 * MonthlyReturnLookup.AgentUtin and finds the Months row for the selected month. It then takes the
 * first return LatestOfMonth yields for that agent and month, and loads that return's undeleted
 * lines ordered by MonthlyReturnsId. The lines are loaded and wrapped as an in-memory IQueryable.
 * A missing UTIN or an unmatched month is a validation error, and failures are logged as a
 * database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DisplayMonthlyReturnDetailsList;

internal sealed class GetMonthlyReturnDetailsListQueryHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetMonthlyReturnDetailsListQueryHandler> logger)
    : IQueryHandler<GetMonthlyReturnDetailsListQuery, Response<IQueryable<EmployerMonthlyReturnDetailsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerMonthlyReturnDetailsDto>>>> Handle(GetMonthlyReturnDetailsListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var taxAgentUtin = MonthlyReturnLookup.AgentUtin(userContext, request.taxAgentUtin);
            if (string.IsNullOrEmpty(taxAgentUtin))
            {
                return Errors.Common.Validation("TaxAgentUtin", "Tax agent UTIN is required.");
            }

            var month = await MonthlyReturnLookup.FindMonthAsync(unitOfWork.Set<Months>(), request.selectedMonth, cancellationToken);
            if (month is null)
            {
                return Errors.Common.Validation("Month", "Select a month by name or number.");
            }

            // The cast to long? lets FirstOrDefaultAsync return null rather than 0 when the agent
            // has no return for that month.
            var returnId = await employerMonthlyReturnsRepository.GetAll().LatestOfMonth(taxAgentUtin, month.MonthId)
                .Select(x => (long?)x.EmployerMonthlyReturnsId).FirstOrDefaultAsync(cancellationToken);
            var lines = await unitOfWork.Set<EmployerMonthlyReturnDetails>()
                .Where(d => d.EmployerMonthlyReturnsId == returnId && d.IsDeleted == false)
                .OrderBy(d => d.MonthlyReturnsId)
                .Select(MonthlyReturnLookup.DetailLine)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            return new Response<IQueryable<EmployerMonthlyReturnDetailsDto>>(lines.AsQueryable(), true);
        }
        catch (Exception ex)
        {
            // Logs the month and UTIN as the request gave them, not the resolved ones.
            logger.LogError(ex, "An error occurred while retrieving the {Month} monthly return lines of {TaxAgentUtin}", request.selectedMonth, request.taxAgentUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
