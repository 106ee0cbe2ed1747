/*
 * Totals one month of a tax agent's undeleted monthly return detail lines.
 * MonthlyReturnLookup.AgentUtin picks the agent UTIN from the user context and the request.
 * FindMonthAsync resolves the selected month against the Months table. The year defaults to the
 * current calendar year. Only the four money columns are fetched, then summed in memory with nulls
 * counted as zero. A missing agent or an unknown month is a validation error, a month with no
 * lines is NotFound, and any exception is logged as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.MonthlyReturn;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetMonthlyReturnAnalysis;

internal sealed class GetMonthlyScheduleAnalysisQueryHandler(IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetMonthlyScheduleAnalysisQueryHandler> logger)
    : IQueryHandler<GetMonthlyScheduleAnalysisQuery, MonthlyScheduleAnalysisDto>
{
    public async Task<ErrorOr<MonthlyScheduleAnalysisDto>> Handle(GetMonthlyScheduleAnalysisQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var taxAgentUtin = MonthlyReturnLookup.AgentUtin(userContext, request.TaxAgentUtin);
            if (string.IsNullOrEmpty(taxAgentUtin))
            {
                return Errors.Common.Validation("TaxAgentUtin", "Tax agent UTIN is required.");
            }

            var month = await MonthlyReturnLookup.FindMonthAsync(unitOfWork.Set<Months>(), request.SelectedMonth, cancellationToken);
            if (month is null)
            {
                return Errors.Common.Validation("Month", "Select a month by name or number.");
            }

            // DateTime.Now reads the server's local clock, so the default year is the server's
            // current year.
            var taxYear = request.TaxYear ?? DateTime.Now.Year;
            // SQLite keeps decimals as text, so the month's lines are summed here rather than in SQL.
            var lines = await unitOfWork.Set<EmployerMonthlyReturnDetails>()
                .Where(d => d.TaxAgentUtin == taxAgentUtin && d.TaxYear == taxYear && d.MonthId == month.MonthId && d.IsDeleted == false)
                .Select(d => new { d.TotalMonthIncome, d.TaxDeducted, d.TaxPayable, d.NetTax })
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            // An empty month is reported as NotFound rather than as a result with zero totals.
            if (lines.Count == 0)
            {
                return Errors.Common.NotFound("MonthlyReturn", $"No {month.MonthName} {taxYear} monthly return of {taxAgentUtin}.");
            }

            // StaffCount is the number of detail lines fetched. For example, TaxDeducted values of
            // 100, null and 50 give a TotalTaxDeducted of 150.
            return new MonthlyScheduleAnalysisDto
            {
                StaffCount = lines.Count,
                TotalIncome = lines.Sum(d => d.TotalMonthIncome ?? 0),
                TotalTaxDeducted = lines.Sum(d => d.TaxDeducted ?? 0),
                TotalTaxPayable = lines.Sum(d => d.TaxPayable ?? 0),
                TotalNetTax = lines.Sum(d => d.NetTax ?? 0)
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while analysing the {Month} {TaxYear} monthly schedule of {TaxAgentUtin}", request.SelectedMonth, request.TaxYear, request.TaxAgentUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
