/*
 * Builds the annual review: every non-deleted annual return header for one tax year, each with the
 * summed income and tax of its lines and a count of those lines. Headers come from one repository
 * and lines from another. The join and grouping run in the database; sorting by agent name and
 * text formatting then happen in memory. When the user context holds a UTIN, only that agent's
 * returns are included; an empty UTIN includes every agent.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReview;

internal sealed class GetAnnualReviewQueryHandler(
    IEmployerReturnRepository employerReturnRepository,
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IUserContext userContext,
    ILogger<GetAnnualReviewQueryHandler> logger) : IQueryHandler<GetAnnualReviewQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GetAnnualReviewQuery request, CancellationToken cancellationToken)
    {
        // A null or empty taxYear falls back to the year before the current server year. Any other
        // text must parse as an int, so text such as "last" gives null and the validation error
        // below.
        var taxYear = string.IsNullOrEmpty(request.taxYear) ? DateTime.Now.Year - 1 : int.TryParse(request.taxYear, out var year) ? year : (int?)null;
        if (taxYear is null)
        {
            return Errors.Common.Validation("AnnualReturn.TaxYear", "Tax year must be a number.");
        }

        try
        {
            var taxAgentUtin = userContext.Utin;
            // headers stays a query here; it is joined into the line query below rather than
            // loaded on its own.
            var headers = employerReturnRepository.Get(x => x.TaxYear == taxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false
                && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin));
            // One row a filed return: its lines' totals and staff count.
            var returns = await employerAnnualReturnsRepository.Get(x => x.IsDeleted == false)
                .Join(headers, l => l.EmployerReturnsId, h => (long?)h.Id, (l, h) => new { l, h })
                .GroupBy(x => new { x.h.Id, x.h.TaxAgentUtin, x.h.TaxAgentName, x.h.CreatedAt })
                .Select(g => new
                {
                    g.Key.TaxAgentUtin, g.Key.TaxAgentName, g.Key.CreatedAt,
                    TotalIncome = g.Sum(x => x.l.TotalIncome ?? 0), TaxPayable = g.Sum(x => x.l.TaxPayable ?? 0), StaffCount = g.Count()
                })
                .ToListAsync(cancellationToken);

            // "N" with the invariant culture adds thousands separators and two decimals, so
            // 1234567.5 becomes "1,234,567.50".
            var rows = returns.OrderBy(x => x.TaxAgentName).Select(x => new EmployerFormAReturnsDto
            {
                TaxAgentUtin = x.TaxAgentUtin,
                TaxAgentName = x.TaxAgentName,
                Year = taxYear.ToString(),
                CreatedOnFormated = x.CreatedAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                TotalIncome = x.TotalIncome,
                TotalFormAMonthIncomeFormated = x.TotalIncome.ToString("N", CultureInfo.InvariantCulture),
                TotalFormAMonthTaxComputedFormated = x.TaxPayable.ToString("N", CultureInfo.InvariantCulture),
                StaffCount = x.StaffCount
            }).ToList();

            return new Response<IQueryable<EmployerFormAReturnsDto>>(rows.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the annual review for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
