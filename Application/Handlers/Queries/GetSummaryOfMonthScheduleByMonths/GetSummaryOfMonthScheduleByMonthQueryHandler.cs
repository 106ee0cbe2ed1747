/*
 * Summarises one monthly return of a tax agent for a selected month. The agent and month are
 * resolved through MonthlyReturnLookup, as the monthly analysis does. The return is chosen by
 * LatestOfMonth using only the agent and month, since no year is passed. It is projected into an
 * anonymous object together with a count of its undeleted detail lines. The result is sent as a
 * MessageClass with StatusId 1 and the summary as Data. A missing agent or month is a validation
 * error, no return is NotFound, and exceptions are logged as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetSummaryOfMonthScheduleByMonths;

internal sealed class GetSummaryOfMonthScheduleByMonthQueryHandler(IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetSummaryOfMonthScheduleByMonthQueryHandler> logger)
    : IQueryHandler<GetSummaryOfMonthScheduleByMonthQuery, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(GetSummaryOfMonthScheduleByMonthQuery request, CancellationToken cancellationToken)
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

            // details is a query, not a list, so the staff count in the projection becomes a
            // subquery of the same SQL statement.
            var details = unitOfWork.Set<EmployerMonthlyReturnDetails>();
            var summary = await unitOfWork.Set<EmployerMonthlyReturns>().LatestOfMonth(taxAgentUtin, month.MonthId)
                .Select(x => new
                {
                    x.EmployerMonthlyReturnsId,
                    x.TaxAgentUtin,
                    x.TaxAgentName,
                    x.TaxYear,
                    Month = x.Month.MonthName,
                    StaffCount = details.Count(d => d.EmployerMonthlyReturnsId == x.EmployerMonthlyReturnsId && d.IsDeleted == false),
                    x.TotalIncome,
                    x.TotalTaxDeducted,
                    x.TaxComputed,
                    x.CreatedOn
                })
                .FirstOrDefaultAsync(cancellationToken);
            if (summary is null)
            {
                return Errors.Common.NotFound("MonthlyReturn", $"No {month.MonthName} monthly return of {taxAgentUtin}.");
            }

            // Data is an anonymous type, so callers only see its serialized fields. The message is
            // built from the month name and the chosen return's own tax year.
            return new MessageClass { StatusId = 1, Message = $"{summary.Month} {summary.TaxYear} monthly schedule summary.", Data = summary };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while summarising the {Month} monthly schedule of {TaxAgentUtin}", request.selectedMonth, request.taxAgentUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
