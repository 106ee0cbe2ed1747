using Application.Abstractions.Data;
using Domain.Application.Entities;
using Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace Application.Handlers.Queries.DashBoard;

using Domain.Application.Entities.DirectAssessments;

internal sealed record ReturnStatistic(string ReturnType, string TaxYear, int Count, decimal TotalTax);

// The payer's filed returns counted and totalled by kind and year. A return is an annual return header, a Form A
// upload (its rows share CreatedAt, as the Form A list groups them), a monthly return, a withholding reference, or an
// assessment; the tax is what each kind states: remitted, payable, deducted, withheld, assessed.
internal static class PayerReturnStatistics
{
    public const string Assessment = "DirectAssessment";

    public static async Task<List<ReturnStatistic>> ForPayerAsync(IUnitOfWork unitOfWork, string payerUtin, CancellationToken cancellationToken)
    {
        var entries = new List<(string Type, string Year, string Return, decimal Tax)>();
        entries.AddRange((await unitOfWork.Set<EmployerReturns>()
                .Where(x => x.TaxAgentUtin == payerUtin && x.IsDeleted != true && (x.ReturnType == null || x.ReturnType == (int)ReturnTypes.Annual))
                .Select(x => new { x.Id, x.TaxYear }).ToListAsync(cancellationToken))
            .Select(x => (nameof(ReturnTypes.Annual), Convert.ToString(x.TaxYear), Convert.ToString(x.Id), 0m)));
        entries.AddRange((await unitOfWork.Set<EmployerAnnualReturns>()
                .Where(x => x.TaxAgentUtin == payerUtin && x.IsDeleted != true)
                .Select(x => new { x.TaxYear, x.TaxRemitted }).ToListAsync(cancellationToken))
            .Select(x => (nameof(ReturnTypes.Annual), Convert.ToString(x.TaxYear), (string)null, x.TaxRemitted ?? 0m)));
        entries.AddRange((await unitOfWork.Set<EmployerFormAReturns>()
                .Where(x => x.TaxAgentUtin == payerUtin && !x.IsDeleted)
                .Select(x => new { x.Year, x.CreatedAt, x.TaxPayable }).ToListAsync(cancellationToken))
            .Select(x => (nameof(ReturnTypes.FormAReturns), x.Year, x.CreatedAt.ToString("O"), x.TaxPayable ?? 0m)));
        entries.AddRange((await unitOfWork.Set<EmployerMonthlyReturns>()
                .Where(x => x.TaxAgentUtin == payerUtin && x.IsDeleted != true)
                .Select(x => new { x.EmployerMonthlyReturnsId, x.TaxYear, x.TotalTaxDeducted }).ToListAsync(cancellationToken))
            .Select(x => (nameof(ReturnTypes.Monthly), Convert.ToString(x.TaxYear), Convert.ToString(x.EmployerMonthlyReturnsId), x.TotalTaxDeducted ?? 0m)));
        entries.AddRange((await unitOfWork.Set<WithholdingReturn>()
                .Where(x => x.TaxAgentUtin == payerUtin && x.IsDeleted != true)
                .Select(x => new { x.TaxYear, x.WhtTransReferenceNumber, x.WhtAmount }).ToListAsync(cancellationToken))
            .Select(x => (nameof(ReturnTypes.Withholding), x.TaxYear, x.WhtTransReferenceNumber, x.WhtAmount ?? 0m)));

        var assessments = await unitOfWork.Set<DirectAssessment>().Where(x => x.PayerUtin == payerUtin)
            .Select(x => new { x.TaxYear, x.AssessmentNumber, x.PreviousAssessment, x.Amount }).ToListAsync(cancellationToken);
        // A revised assessment replaces the one it names, so only the latest of a year is owed.
        var revised = assessments.Select(x => x.PreviousAssessment).Where(x => x != null).ToHashSet();
        entries.AddRange(assessments.Select(x => (Assessment, x.TaxYear, x.AssessmentNumber, revised.Contains(x.AssessmentNumber) ? 0m : x.Amount)));

        return entries.GroupBy(x => (x.Type, x.Year))
            .Select(g => new ReturnStatistic(g.Key.Type, g.Key.Year, g.Where(x => x.Return != null).Select(x => x.Return).Distinct().Count(), g.Sum(x => x.Tax)))
            .OrderByDescending(x => x.TaxYear).ThenBy(x => x.ReturnType).ToList();
    }
}
