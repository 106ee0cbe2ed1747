/*
 * Lists one tax year's non-deleted monthly returns, each with a count of its live detail lines,
 * limited to the current agent when the user context has a UTIN. The year text is parsed first.
 * The query, including the per-return count, then runs in the database. The formatted total and
 * the final ordering are applied to the loaded list.
 */
using System.Globalization;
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

namespace Application.Handlers.Queries.GetDisplayAllMonthlyReturns;

internal sealed class GetAllMonthlyReturnsQueryHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetAllMonthlyReturnsQueryHandler> logger)
    : IQueryHandler<GetAllMonthlyReturnsQuery, Response<IQueryable<EmployerMonthlyReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerMonthlyReturnsDto>>>> Handle(GetAllMonthlyReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Parsing happens inside the try, so an exception from MonthlyReturnLookup is logged
            // and returned as a database error rather than thrown to the caller.
            if (MonthlyReturnLookup.TaxYear(request.taxYear) is not int taxYear)
            {
                return Errors.Common.Validation("TaxYear", "Tax year must be a year.");
            }

            var taxAgentUtin = userContext.Utin;
            // details is only a query, used inside the projection below so each return's staff
            // count becomes a database subquery.
            var details = unitOfWork.Set<EmployerMonthlyReturnDetails>();
            // The count is correlated on EmployerMonthlyReturnsId and skips deleted lines, so a
            // return with three live lines and one deleted line reports 3.
            var returns = await employerMonthlyReturnsRepository
                .Get(x => x.TaxYear == taxYear && x.IsDeleted == false && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .Select(x => new EmployerMonthlyReturnsDto
                {
                    Id = x.EmployerMonthlyReturnsId,
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = x.TaxAgentName,
                    TaxYear = x.TaxYear,
                    PeriodId = x.PeriodId,
                    MonthId = x.MonthId,
                    MonthName = x.Month.MonthName,
                    TotalIncome = x.TotalIncome,
                    TotalAmount = x.TotalTaxDeducted,
                    StaffCount = details.Count(d => d.EmployerMonthlyReturnsId == x.EmployerMonthlyReturnsId && d.IsDeleted == false),
                    CreatedOn = x.CreatedOn
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            // A null TotalAmount is formatted as "0.00", while the numeric TotalAmount itself
            // stays null.
            returns.ForEach(x => x.TotalAmountFormated = (x.TotalAmount ?? 0).ToString("N", CultureInfo.InvariantCulture));

            // Rows are sorted by agent name, then by UTIN so agents who share a name stay apart,
            // then by MonthId so each agent's months appear in order.
            return new Response<IQueryable<EmployerMonthlyReturnsDto>>(returns.OrderBy(x => x.TaxAgentName).ThenBy(x => x.TaxAgentUtin).ThenBy(x => x.MonthId).AsQueryable(), true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving monthly returns for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
