/*
 * Builds the per-agent analysis for one month of one tax year: the income, tax computed and live
 * staff count of each monthly return, in the same DTO the annual review uses. The year text and
 * the month selection are resolved first, each failing with its own validation error. The filtered
 * query and its counting subquery then run in the database, and text formatting and ordering
 * follow in memory. A non-empty UTIN in the user context limits the rows to that agent.
 */
using System.Globalization;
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

internal sealed class GetDisplayMonthlyReturnAnalysisListQueryHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetDisplayMonthlyReturnAnalysisListQueryHandler> logger)
    : IQueryHandler<GetDisplayMonthlyReturnAnalysisListQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GetDisplayMonthlyReturnAnalysisListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            if (MonthlyReturnLookup.TaxYear(request.taxYear) is not int taxYear)
            {
                return Errors.Common.Validation("TaxYear", "Tax year must be a year.");
            }

            // FindMonthAsync receives the Months set and the raw selection; the returns are then
            // filtered by the found row's MonthId, not by the text.
            var month = await MonthlyReturnLookup.FindMonthAsync(unitOfWork.Set<Months>(), request.selectedMonth, cancellationToken);
            if (month is null)
            {
                return Errors.Common.Validation("Month", "Select a month by name or number.");
            }

            var taxAgentUtin = userContext.Utin;
            var details = unitOfWork.Set<EmployerMonthlyReturnDetails>();
            // Only the columns the DTO needs are read, plus a database-side count of the return's
            // live detail lines.
            var returns = await employerMonthlyReturnsRepository
                .Get(x => x.TaxYear == taxYear && x.MonthId == month.MonthId && x.IsDeleted == false && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .Select(x => new
                {
                    x.TaxAgentUtin,
                    x.TaxAgentName,
                    x.CreatedOn,
                    x.TotalIncome,
                    x.TaxComputed,
                    StaffCount = details.Count(d => d.EmployerMonthlyReturnsId == x.EmployerMonthlyReturnsId && d.IsDeleted == false)
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Null income or tax shows as "0.00" in the formatted fields, while TotalIncome keeps
            // its null; a null CreatedOn leaves CreatedOnFormated null. The time is shown on a
            // 12-hour clock with an AM/PM marker.
            var analysis = returns.Select(x => new EmployerFormAReturnsDto
            {
                TaxAgentUtin = x.TaxAgentUtin,
                TaxAgentName = x.TaxAgentName,
                Year = Convert.ToString(taxYear, CultureInfo.InvariantCulture),
                CreatedOnFormated = x.CreatedOn?.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                TotalIncome = x.TotalIncome,
                TotalFormAMonthIncomeFormated = (x.TotalIncome ?? 0).ToString("N", CultureInfo.InvariantCulture),
                TotalFormAMonthTaxComputedFormated = (x.TaxComputed ?? 0).ToString("N", CultureInfo.InvariantCulture),
                StaffCount = x.StaffCount
            });

            // ToList runs the in-memory projection once, so the returned queryable enumerates a
            // fixed list. Agents with the same name are ordered by UTIN.
            return new Response<IQueryable<EmployerFormAReturnsDto>>(analysis.OrderBy(x => x.TaxAgentName).ThenBy(x => x.TaxAgentUtin).ToList().AsQueryable(), true);
        }
        catch (Exception ex)
        {
            // Both raw inputs are logged, so an odd month or year text can be seen next to the
            // exception.
            logger.LogError(ex, "An error occurred while retrieving the monthly return analysis for {Month} of Tax Year: {TaxYear}", request.selectedMonth, request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
