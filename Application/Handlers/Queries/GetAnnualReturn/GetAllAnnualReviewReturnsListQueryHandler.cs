/*
 * Builds the review list of one tax year's submitted annual returns, with each employer's
 * shortfall figures. It resolves the tax year and filing deadline, then joins annual return rows
 * to employer returns not yet worked on, matching them by tax agent UTIN. The rows are grouped per
 * employer return so the database sums the money columns. The shortfalls are then worked out in
 * memory and formatted as strings. Any exception is logged and returned as a database error
 * instead of being thrown.
 */
using System.Globalization;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReturn;

internal sealed class GetAllAnnualReviewReturnsListQueryHandler(
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IEmployerReturnRepository employerReturnRepository,
    ILogger<GetAllAnnualReviewReturnsListQueryHandler> logger,
    IUnitOfWork unitOfWork
) : IQueryHandler<GetAllAnnualReviewReturnsListQuery, Response<IQueryable<AnnualReturnsSubmittedReview>>>
{
    private readonly IEmployerAnnualReturnsRepository _employerAnnualReturnsRepository = employerAnnualReturnsRepository;
    private readonly IEmployerReturnRepository _employerReturnRepository = employerReturnRepository;
    private readonly ILogger<GetAllAnnualReviewReturnsListQueryHandler> _logger = logger;
    private readonly IUnitOfWork _unitOfWork = unitOfWork;

    public async Task<ErrorOr<Response<IQueryable<AnnualReturnsSubmittedReview>>>> Handle(
        GetAllAnnualReviewReturnsListQuery request, 
        CancellationToken cancellationToken
    )
    {
        try
        {
            // Both queries filter on the returned year, not on request.taxYear, and finalDate is
            // later used to flag late filings.
            var (usedTaxYear, finalDate) = await AnnualReturnDeadline.FinalDateAsync(_unitOfWork, request.taxYear, cancellationToken);

            // Deleted rows are excluded. The projection keeps only the join key and the money
            // columns so the SQL stays narrow.
            var annual = _employerAnnualReturnsRepository
                .Get(a => a.TaxYear == usedTaxYear && a.IsDeleted == false)
                .Select(a => new { a.TaxAgentUtin, a.TaxYear, TotalIncome = a.TotalIncome, TaxPayable = a.TaxPayable, TaxRemitted = a.TaxRemitted, TaxDeducted = a.TaxDeducted });

            // Only employer returns with WorkedOn false are listed, so a return drops out of this
            // review once it is marked worked on.
            var empReturns = _employerReturnRepository
                .Get(b => b.TaxYear == usedTaxYear && b.IsDeleted == false && b.WorkedOn == false)
                .Select(b => new
                {
                    b.Id,
                    b.TaxAgentUtin,
                    b.TaxAgentName,
                    b.CourtesyTitle,
                    b.HouseNumber,
                    b.Area,
                    b.City,
                    b.Salutation,
                    b.PaymentCode,
                    b.VerifiedAmountPaid,
                    b.IsReviewLetterPrinted,
                    b.IsReviewed,
                    b.CreatedAt
                });

            // This is an inner join: an employer return with no matching annual rows does not
            // appear at all. An employer return with three annual rows yields three pairs.
            var empAnnual = annual.Join(
                    empReturns,
                    a => a.TaxAgentUtin,
                    b => b.TaxAgentUtin,
                    (a, b) => new { a, b });

            // The key includes b.Id, so each group is exactly one employer return. Count is how
            // many annual rows matched it, and the sums total those rows, with nulls counted as 0.
            var groupResult = empAnnual
                .GroupBy(x => new {
                    x.a.TaxAgentUtin,
                    x.b.TaxAgentName,
                    x.a.TaxYear,
                    x.b.CourtesyTitle,
                    x.b.HouseNumber,
                    x.b.Area,
                    x.b.City,
                    x.b.Salutation,
                    x.b.PaymentCode,
                    x.b.IsReviewLetterPrinted,
                    x.b.IsReviewed,
                    x.b.VerifiedAmountPaid,
                    x.b.Id,
                    x.b.CreatedAt
                })
                .Select(g => new {
                    g.Key.TaxAgentUtin,
                    g.Key.TaxAgentName,
                    g.Key.TaxYear,
                    g.Key.CourtesyTitle,
                    g.Key.HouseNumber,
                    g.Key.Area,
                    g.Key.City,
                    g.Key.Salutation,
                    g.Key.PaymentCode,
                    g.Key.IsReviewLetterPrinted,
                    g.Key.IsReviewed,
                    g.Key.VerifiedAmountPaid,
                    g.Key.Id,
                    Count = g.Count(),
                    GrossIncome = g.Sum(x => x.a.TotalIncome ?? 0),
                    TaxPayable = g.Sum(x => x.a.TaxPayable ?? 0),
                    TaxRemitted = g.Sum(x => x.a.TaxRemitted ?? 0),
                    TaxDeducted = g.Sum(x => x.a.TaxDeducted ?? 0),
                    g.Key.CreatedAt
                });

            // The query runs here in a single round trip, ordered by tax agent name. Everything
            // after this line runs in memory.
            var result = await groupResult.AsNoTracking()
                .OrderBy(x => x.TaxAgentName)
                .ToListAsync(cancellationToken);

            var mapped = result.Select(a =>
            {
                decimal verifiedAmountPaid = a.VerifiedAmountPaid ?? 0;
                decimal underDeduction = a.TaxPayable - a.TaxDeducted;
                // A verified payment, when present, replaces the self-reported remittance. For
                // example, with TaxPayable 1000, TaxDeducted 800, TaxRemitted 500 and no verified
                // amount, underDeduction is 200, underRemittance is 300 and totalLiability is 500.
                // With a verified amount of 600, underRemittance becomes 200. Negative results are
                // kept as they are.
                decimal underRemittance = a.TaxDeducted - (verifiedAmountPaid == 0 ? a.TaxRemitted : verifiedAmountPaid);
                decimal totalLiability = underDeduction + underRemittance;
                

                // The invariant "N" format gives thousands separators and two decimals, so 1234.5
                // becomes "1,234.50". A return counts as a late filing when the date it was
                // created is after the deadline day.
                return new AnnualReturnsSubmittedReview
                {
                    TaxAgentUtin = a.TaxAgentUtin,
                    TaxAgentName = a.TaxAgentName,
                    TaxYear = a.TaxYear,
                    PaymentCode = a.PaymentCode,
                    TaxAgentCount = a.Count,
                    CourtesyTitle = a.CourtesyTitle,
                    HouseNumber = a.HouseNumber,
                    EmployerReturnsId = a.Id,
                    Area = a.Area,
                    City = a.City,
                    Salutation = a.Salutation,
                    IsReviewLetterPrinted = a.IsReviewLetterPrinted,
                    IsReviewed = a.IsReviewed,
                    GrossIncome = a.GrossIncome.ToString("N", CultureInfo.InvariantCulture),
                    TaxPayable = a.TaxPayable.ToString("N", CultureInfo.InvariantCulture),
                    TaxRemitted = a.TaxRemitted.ToString("N", CultureInfo.InvariantCulture),
                    UnderDeduction = underDeduction.ToString("N", CultureInfo.InvariantCulture),
                    UnderRemittance = underRemittance.ToString("N", CultureInfo.InvariantCulture),
                    TaxDeducted = a.TaxDeducted.ToString("N", CultureInfo.InvariantCulture),
                    TotalLiability = totalLiability.ToString("N", CultureInfo.InvariantCulture),
                    VerifiedAmountPaid = verifiedAmountPaid.ToString("N", CultureInfo.InvariantCulture),
                    IsLateFine = a.CreatedAt.Date > finalDate
                } ;
            });

            // The Select is lazy, so the mapping runs when the caller enumerates the result.
            // Wrapping it with AsQueryable keeps any further LINQ in memory rather than in the
            // database.
            return new Response<IQueryable<AnnualReturnsSubmittedReview>>(mapped.AsQueryable());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error occurred in GetAllAnnualReviewReturnsListQueryHandler for tax year {request.taxYear}");
            // Every exception, cancellation included, reaches the caller as this same error; the
            // details are only in the log.
            return Errors.Infrastructure.DatabaseError("AnnualReturn", "Failed to process annual return review");
        }
    }
}
