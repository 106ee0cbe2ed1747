/*
 * Classifies a payer's income for one tax year as PAYE, Direct, Dual or None from three sources.
 * The first is annual-return lines naming the payer as the employee. The second is withholding
 * returns naming the payer as beneficiary. The third is the payer's latest direct assessment, read
 * through AssessedReturn. Each source is summarised by count, income and tax, and the
 * classification depends only on whether employment income, other income or both are present. A
 * blank payer or a non-integer year is a validation error; database failures are logged and
 * returned as a database error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Handlers.Commands.Assessment;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DirectAssessment;

using Domain.Application.Entities.DirectAssessments;

// IncomeClassifyId is the UTIN of the payer whose income for the year is classified: employment income from the
// employers' annual returns, withheld income from the withholding returns, and what the payer's latest return declares.
internal sealed class GetIncomeSourceClassificationQueryHandler : IQueryHandler<GetIncomeSourceClassificationQuery, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetIncomeSourceClassificationQueryHandler> _logger;

    public GetIncomeSourceClassificationQueryHandler(IUnitOfWork unitOfWork, ILogger<GetIncomeSourceClassificationQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(GetIncomeSourceClassificationQuery request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.IncomeClassifyId))
        {
            return Errors.Common.Validation("IncomeClassifyId", "The payer to classify is required");
        }
        if (!int.TryParse(request.TaxYear, out var taxYear))
        {
            return Errors.Common.Validation("TaxYear", "Tax year must be a year");
        }

        try
        {
            var payerUtin = request.IncomeClassifyId;
            // The annual returns compare TaxYear with the integer, while the withholding returns
            // and assessments compare it with this string form, so both forms of the same year are
            // needed.
            var year = taxYear.ToString();
            var employment = await _unitOfWork.Set<EmployerAnnualReturns>()
                .Where(x => x.TaxPayerUtin == payerUtin && x.TaxYear == taxYear && x.IsDeleted != true)
                .Select(x => new { x.TotalIncome, x.TaxDeducted }).ToListAsync(cancellationToken);
            var withheld = await _unitOfWork.Set<WithholdingReturn>()
                .Where(x => x.BeneficiaryTin == payerUtin && x.TaxYear == year && x.IsDeleted != true)
                .Select(x => new { x.TransactionAmount, x.WhtAmount }).ToListAsync(cancellationToken);
            // Only the assessment with the highest AssessmentCount is read, so earlier assessments
            // of the year add nothing, and its Amount is the tax shown.
            var latest = await _unitOfWork.Set<DirectAssessment>().Where(x => x.PayerUtin == payerUtin && x.TaxYear == year)
                .OrderByDescending(x => x.AssessmentCount).FirstOrDefaultAsync(cancellationToken);
            var declared = latest is null ? null : AssessedReturn.Read(latest);

            // A direct return's income is all other income; a dual return splits employment from other income.
            var declaredEmployment = declared?.ReturnKind == AssessedReturn.Dual ? declared.GrossIncome : 0m;
            // Worked case: a dual return with GrossIncome 500 and OtherTaxableIncome 200 gives
            // employment 500 and other 200. A direct return with the same figures gives employment
            // 0 and other 700.
            var declaredOther = declared is null ? 0m : declared.GrossIncome + declared.OtherTaxableIncome - declaredEmployment;
            // The direct assessment count is only 0 or 1 because just the latest assessment is
            // read; its income is declared employment plus declared other income, and null sums
            // count as 0.
            var sources = new[]
            {
                new { Source = "Employment", Count = employment.Count, Income = employment.Sum(x => x.TotalIncome ?? 0m), Tax = employment.Sum(x => x.TaxDeducted ?? 0m) },
                new { Source = "Withholding", Count = withheld.Count, Income = withheld.Sum(x => x.TransactionAmount ?? 0m), Tax = withheld.Sum(x => x.WhtAmount ?? 0m) },
                new { Source = "Direct assessment", Count = latest is null ? 0 : 1, Income = declaredEmployment + declaredOther, Tax = latest?.Amount ?? 0m },
            };
            // Withholding returns with no annual-return lines and no declared employment give
            // Direct; annual-return lines alone give PAYE; both give Dual; neither gives None.
            var hasEmployment = employment.Count > 0 || declaredEmployment > 0;
            var hasOther = withheld.Count > 0 || declaredOther > 0;
            var classification = hasEmployment && hasOther ? "Dual" : hasEmployment ? "PAYE" : hasOther ? "Direct" : "None";

            return new MessageClass
            {
                StatusId = 1,
                Message = $"Income for {year} classified as {classification}.",
                Data = new { PayerUtin = payerUtin, TaxYear = year, Classification = classification, Sources = sources },
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while classifying the income of {PayerUtin} for {TaxYear}", request.IncomeClassifyId, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
