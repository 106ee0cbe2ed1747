using Application.Abstractions.Data;
using Domain.Application.Entities.LateSubmissionFines;
using Microsoft.EntityFrameworkCore;

namespace Application.Helper;

// The final date for a year's annual returns, shared by the review list and the late returns list.
public static class AnnualReturnDeadline
{
    public static async Task<(int TaxYear, DateTime FinalDate)> FinalDateAsync(IUnitOfWork unitOfWork, string taxYear, CancellationToken cancellationToken)
    {
        // An empty year means the previous calendar year. A non-numeric year throws here and
        // is reported as a database error.
        int usedTaxYear = !string.IsNullOrEmpty(taxYear) ? int.Parse(taxYear) : DateTime.Now.Year - 1;
        int yearAfter = !string.IsNullOrEmpty(taxYear) ? usedTaxYear + 1 : DateTime.Now.Year;
        // Without an ordering, any one of several active records for the year may supply the
        // deadline.
        var fine = await unitOfWork.Set<LateSubmissionFine>().AsNoTracking()
            .FirstOrDefaultAsync(x => x.Year == usedTaxYear && x.IsActive, cancellationToken);

        // With no active fine record, the deadline is 31 January of the year after the tax
        // year.
        return (usedTaxYear, fine?.FinalSubmissionDate ?? new DateTime(yearAfter, 1, 31));
    }
}
