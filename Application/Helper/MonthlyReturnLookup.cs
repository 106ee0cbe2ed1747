using System.Linq.Expressions;
using Application.Abstractions.Authentication.Custom;
using Application.Models.EmployerReturn;
using Domain.Application.Entities;
using Microsoft.EntityFrameworkCore;

namespace Application.Helper;

public static class MonthlyReturnLookup
{
    // A payer (UTIN on the token) only ever sees its own returns; staff name the agent they look at.
    public static string AgentUtin(IUserContext userContext, string requestedUtin) =>
        string.IsNullOrEmpty(userContext.Utin) ? requestedUtin?.Trim() : userContext.Utin;

    // The grids send the month by name ("January") or by number ("1").
    public static Task<Months> FindMonthAsync(IQueryable<Months> months, string selectedMonth, CancellationToken cancellationToken)
    {
        var value = selectedMonth?.Trim().ToLower() ?? string.Empty;
        _ = int.TryParse(value, out var monthId);
        return months.FirstOrDefaultAsync(m => m.MonthId == monthId || m.MonthName.ToLower() == value, cancellationToken);
    }

    // An empty year means the current one; text that is no year gives null.
    public static int? TaxYear(string taxYear) =>
        string.IsNullOrWhiteSpace(taxYear) ? DateTime.Now.Year : int.TryParse(taxYear, out var year) ? year : null;

    // Routes that name a month but no year read the agent's latest filing of that month.
    public static IQueryable<EmployerMonthlyReturns> LatestOfMonth(this IQueryable<EmployerMonthlyReturns> returns, string taxAgentUtin, int monthId) =>
        returns.Where(x => x.TaxAgentUtin == taxAgentUtin && x.MonthId == monthId && x.IsDeleted == false)
            .OrderByDescending(x => x.TaxYear).ThenByDescending(x => x.EmployerMonthlyReturnsId);

    public static readonly Expression<Func<EmployerMonthlyReturnDetails, EmployerMonthlyReturnDetailsDto>> DetailLine = d => new EmployerMonthlyReturnDetailsDto
    {
        Surname = d.Surname,
        Othernames = d.Othernames,
        StaffId = d.StaffId,
        TaxPayerUtin = d.TaxPayerUtin,
        TotalMonthIncome = d.TotalMonthIncome,
        TaxDeducted = d.TaxDeducted,
        TotalDeductions = d.TotalDeductions,
        Reliefs = d.Reliefs,
        TaxPayable = d.TaxPayable,
        NetTax = d.NetTax
    };
}
