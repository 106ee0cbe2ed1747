/*
 * Holds the Form A queries used by the Form A query handlers. VisibleReturnsAsync picks the
 * non-deleted returns the current user may see, and PerAgentAndYearAsync totals a given query per
 * agent, name and year. The second takes the first's query as input and is where it finally
 * executes.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Models;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using SharedKernel;

namespace Application.Handlers.Queries.AllFormAReturn;

internal static class FormAReturnScope
{
    // As in GetAllFormAReturnListQueryHandler: a user tied to an agent sees that agent's returns only, staff see every agent's.
    public static async Task<ErrorOr<IQueryable<EmployerFormAReturns>>> VisibleReturnsAsync(IEmployerFormAReturnsRepository repository,
        IUserRespository userRepository, IUserContext userContext)
    {
        // The user is found by the email in the user context; no match ends the request with
        // NotFound rather than an empty list.
        var user = await userRepository.GetByEmailAsync(userContext.Email);
        if (user is null)
        {
            return Errors.Common.NotFound("User", "User not found");
        }

        return ErrorOrFactory.From(string.IsNullOrEmpty(user.PayerUtin)
            ? repository.Get(x => x.IsDeleted == false)
            : repository.Get(x => x.IsDeleted == false && x.TaxAgentUtin == user.PayerUtin));
    }

    public static async Task<IQueryable<EmployerFormAReturnsDto>> PerAgentAndYearAsync(IQueryable<EmployerFormAReturns> returns, CancellationToken cancellationToken)
    {
        // Grouping and sums run in the database, so only one row per agent, name and year comes
        // back. Each row carries the latest CreatedAt and, as StaffCount, the number of return
        // rows in that group.
        var groups = await returns
            .GroupBy(x => new { x.TaxAgentUtin, x.TaxAgentName, x.Year })
            .Select(v => new
            {
                v.Key,
                LastFiledAt = v.Max(c => c.CreatedAt),
                TotalIncome = v.Sum(c => c.TotalIncome),
                TaxPayable = v.Sum(c => c.TaxPayable),
                StaffCount = v.LongCount()
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Formatting happens in memory after loading. Null totals show as 0.00, 1234567.5 shows as
        // 1,234,567.50, and times use a 12-hour clock with AM or PM. The result is a materialized
        // list exposed as IQueryable, so further operators on it do not reach the database.
        return groups.Select(v => new EmployerFormAReturnsDto
        {
            TaxAgentUtin = v.Key.TaxAgentUtin,
            TaxAgentName = v.Key.TaxAgentName,
            Year = v.Key.Year,
            CreatedOnFormated = v.LastFiledAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
            TotalIncome = v.TotalIncome,
            TotalFormAMonthIncomeFormated = (v.TotalIncome ?? 0).ToString("N", CultureInfo.InvariantCulture),
            TotalFormAMonthTaxComputedFormated = (v.TaxPayable ?? 0).ToString("N", CultureInfo.InvariantCulture),
            StaffCount = v.StaffCount
        }).OrderBy(x => x.TaxAgentName).ThenByDescending(x => x.Year).ToList().AsQueryable();
    }
}
