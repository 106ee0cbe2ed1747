/*
 * Returns, for one tax year and month, the visible Form A returns whose period overlaps that
 * month. They are totalled per agent, name and year with their monthly income and tax. The year
 * defaults to the server's local current year, and year and month are both checked before any data
 * is read.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AllFormAReturn;

// Per agent, the monthly income and tax of the Form A lines whose period covers the selected month.
internal sealed class GeAllFormAReturnDetailsQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository,
    IUserRespository userRepository, IUserContext userContext, ILogger<GeAllFormAReturnDetailsQueryHandler> logger)
    : IQueryHandler<GeAllFormAReturnDetailsQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GeAllFormAReturnDetailsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var usedTaxYear = !string.IsNullOrEmpty(request.taxYear) ? request.taxYear : Convert.ToString(DateTime.Now.Year);
            // The month comes as its number or its name.
            var month = int.TryParse(request.selectedMonth, out var number) ? number
                : DateTime.TryParseExact(request.selectedMonth, "MMMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var named) ? named.Month : 0;
            // A month that is neither an integer nor a full invariant month name becomes 0 and is
            // rejected here. So "Mar" fails, while "3" and "March" both give 3. The year range
            // keeps the DateTime constructor below from throwing.
            if (!int.TryParse(usedTaxYear, out var year) || year is < 1 or > 9999 || month is < 1 or > 12)
            {
                return Errors.Common.Validation("FormA.Period", "Kindly select a valid tax year and month.");
            }

            var returns = await FormAReturnScope.VisibleReturnsAsync(employerFormAReturnsRepository, userRepository, userContext);
            if (returns.IsError)
            {
                return returns.Errors;
            }

            // For month 2 the window runs from the first at midnight to the last tick of that
            // month's final day. A return counts when its period starts on or before monthEnd and
            // ends on or after monthStart, so any overlap includes it.
            var monthStart = new DateTime(year, month, 1);
            var monthEnd = monthStart.AddMonths(1).AddTicks(-1);
            // The year filter compares the tax year text as given, not the parsed number, so it
            // must match the stored Year text exactly.
            var groups = await returns.Value
                .Where(x => x.Year == usedTaxYear && x.StartMonthDate <= monthEnd && x.EndMonthDate >= monthStart)
                .GroupBy(x => new { x.TaxAgentUtin, x.TaxAgentName, x.Year })
                .Select(v => new
                {
                    v.Key,
                    LastFiledAt = v.Max(c => c.CreatedAt),
                    MonthIncome = v.Sum(c => c.TotalMonthlyIncome),
                    MonthTax = v.Sum(c => c.TotalMonthlyTaxPayable),
                    StaffCount = v.LongCount()
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Monthly sums are cast to decimal in memory. The income total is rounded to two
            // places, the display strings use the N format, and rows are ordered by agent name
            // only.
            var rows = groups.Select(v => new EmployerFormAReturnsDto
            {
                TaxAgentUtin = v.Key.TaxAgentUtin,
                TaxAgentName = v.Key.TaxAgentName,
                Year = v.Key.Year,
                CreatedOnFormated = v.LastFiledAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                TotalIncome = Math.Round((decimal)v.MonthIncome, 2),
                TotalFormAMonthIncomeFormated = ((decimal)v.MonthIncome).ToString("N", CultureInfo.InvariantCulture),
                TotalFormAMonthTaxComputedFormated = ((decimal)v.MonthTax).ToString("N", CultureInfo.InvariantCulture),
                StaffCount = v.StaffCount
            }).OrderBy(x => x.TaxAgentName).ToList().AsQueryable();
            return new Response<IQueryable<EmployerFormAReturnsDto>>(rows, true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving Form A return details for Tax Year: {TaxYear}, Month: {Month}", request.taxYear, request.selectedMonth);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
