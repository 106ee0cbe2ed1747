/*
 * Turns an income tax return into a saved DirectAssessment and answers with its invoice details.
 * The direct and dual command handlers both forward to IncomeTaxReturnFiling.FileAsync and differ
 * only in the return kind they pass, which decides whether tax already deducted is credited.
 * FileAsync validates the model and computes tax on gross plus other taxable income with the
 * summed reliefs. It numbers the assessment after the latest one for the same payer and year,
 * draws a payment code that no stored assessment holds, and saves. The assessed figures travel
 * with the assessment as AssessedReturn JSON, which Read turns back into a record.
 */
using System.Text.Json;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;
using Domain.Application.Entities.DirectAssessments;

namespace Application.Handlers.Commands.Assessment;

// The return as assessed, kept in DirectAssessment.JsonToSentToTaxSmart for the tax office's system.
internal sealed record AssessedReturn(string ReturnKind, decimal GrossIncome, decimal OtherTaxableIncome, decimal TaxDeducted,
    decimal Reliefs, decimal TaxableIncome, decimal TaxPayable)
{
    /// <summary>
    /// Stored as ReturnKind; FileAsync compares only against Dual, so any other kind string is
    /// assessed without the deduction credit.
    /// </summary>
    public const string Direct = "Direct";
    public const string Dual = "Dual";

    /// <summary>
    /// Returns null when the assessment holds no JSON, null or empty; otherwise reads back the
    /// record that FileAsync serialized, with default serializer options on both sides.
    /// </summary>
    public static AssessedReturn Read(DirectAssessment assessment) =>
        string.IsNullOrEmpty(assessment.JsonToSentToTaxSmart) ? null : JsonSerializer.Deserialize<AssessedReturn>(assessment.JsonToSentToTaxSmart);
}

internal static class IncomeTaxReturnFiling
{
    public static async Task<ErrorOr<Response<GenerateInvoiceResponse>>> FileAsync(DirectTaxPayerIncomeTaxReturnsViewModel model, string returnKind,
        IUnitOfWork unitOfWork, IUserContext userContext, ILogger logger, CancellationToken cancellationToken)
    {
        // A null model or a blank UTIN is rejected first, so every later step can read
        // model.PayerUtin.
        if (model is null || string.IsNullOrWhiteSpace(model.PayerUtin))
        {
            return Errors.Common.Validation("PayerUtin", "Payer UTIN is required");
        }
        // TaxYear arrives as text: "2023" passes, while "abc", "0" or "-5" fail. The parsed value
        // is written back as taxYear.ToString(), so a padded " 2023 " is stored and matched as
        // "2023".
        if (!int.TryParse(model.TaxYear, out var taxYear) || taxYear < 1)
        {
            return Errors.Common.Validation("TaxYear", "Tax year must be a year");
        }
        decimal[] amounts = [model.GrossIncome, model.OtherTaxableIncome, model.TaxDeducted, model.HealthInsurance, model.HousingFund, model.LifeAssurance, model.Pension, model.Gratuity];
        // Zero is accepted for every amount, TaxDeducted included.
        if (amounts.Any(a => a < 0))
        {
            return Errors.Common.Validation("Amount", "Amounts cannot be negative");
        }
        // This runs after the negative check, so a zero sum means both incomes are zero; reliefs
        // alone never make a return valid.
        if (model.GrossIncome + model.OtherTaxableIncome == 0)
        {
            return Errors.Common.Validation("GrossIncome", "The return declares no income");
        }

        try
        {
            var reliefs = model.HealthInsurance + model.HousingFund + model.LifeAssurance + model.Pension + model.Gratuity;
            // Only TaxPayable decides the amount, and TaxableIncome is kept just for the stored
            // JSON. Dual example: a TaxPayable of 120,000 less a TaxDeducted of 100,000 gives
            // 20,000.
            var tax = PersonalIncomeTax.Compute(model.GrossIncome + model.OtherTaxableIncome, reliefs);
            // The dual return credits the tax already deducted from the employment income; a credit above the tax leaves nothing to pay.
            var amount = returnKind == AssessedReturn.Dual ? Math.Max(0m, tax.TaxPayable - model.TaxDeducted) : tax.TaxPayable;

            var assessments = unitOfWork.Set<DirectAssessment>();
            // DirectAssessment holds the year as text, so the lookup compares this normalized
            // string.
            var year = taxYear.ToString();
            // A return filed again for an assessed year revises the latest assessment of that year.
            var previous = await assessments.Where(x => x.PayerUtin == model.PayerUtin && x.TaxYear == year)
                .OrderByDescending(x => x.AssessmentCount).FirstOrDefaultAsync(cancellationToken);
            // With no earlier assessment the count is 1. A latest count of 2 gives 3, making the
            // number DA/2023/<utin>/3, and PreviousAssessment points at the assessment being
            // revised.
            var count = (previous?.AssessmentCount ?? 0) + 1;
            string paymentCode;
            do
            {
                // Takes the first 16 hex digits of a new GUID, upper-cased; the loop draws again
                // while any stored assessment already has that code.
                paymentCode = Guid.NewGuid().ToString("N")[..16].ToUpperInvariant();
            }
            while (await assessments.AnyAsync(x => x.PaymentCode == paymentCode, cancellationToken));

            var assessment = new DirectAssessment
            {
                AssessmentNumber = $"DA/{year}/{model.PayerUtin}/{count}",
                PaymentCode = paymentCode,
                PayerUtin = model.PayerUtin,
                TaxYear = year,
                Amount = amount,
                PreviousAssessment = previous?.AssessmentNumber,
                AssessmentCount = count,
                ModifiedOn = DateTime.UtcNow,
                CreatedBy = userContext.Email,
                JsonToSentToTaxSmart = JsonSerializer.Serialize(new AssessedReturn(returnKind, model.GrossIncome, model.OtherTaxableIncome,
                    model.TaxDeducted, reliefs, tax.TaxableIncome, tax.TaxPayable)),
            };
            await assessments.AddAsync(assessment, cancellationToken);
            // Nothing is stored before this save, so an error up to here leaves no assessment
            // behind.
            await unitOfWork.SaveChangesAsync(cancellationToken);

            return Response<GenerateInvoiceResponse>.Success(new GenerateInvoiceResponse
            {
                AssessmentNumber = assessment.AssessmentNumber,
                PaymentCode = assessment.PaymentCode,
                PayerUtin = assessment.PayerUtin,
                TaxYear = assessment.TaxYear,
                Amount = assessment.Amount,
            }, "Assessment generated");
        }
        catch (Exception ex)
        {
            // Only failures after validation reach here; validation errors return directly and are
            // not logged.
            logger.LogError(ex, "An error occurred while processing the {ReturnKind} income tax return of {PayerUtin}", returnKind, model.PayerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}

/// <summary>
/// Files direct returns, assessed on the full tax payable.
/// </summary>
internal sealed class ProcessDirectTaxPayerIncomeCommandHandler : ICommandHandler<ProcessDirectTaxPayerIncomeCommand, Response<GenerateInvoiceResponse>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly ILogger<ProcessDirectTaxPayerIncomeCommandHandler> _logger;

    public ProcessDirectTaxPayerIncomeCommandHandler(IUnitOfWork unitOfWork, IUserContext userContext, ILogger<ProcessDirectTaxPayerIncomeCommandHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _logger = logger;
    }

    public Task<ErrorOr<Response<GenerateInvoiceResponse>>> Handle(ProcessDirectTaxPayerIncomeCommand request, CancellationToken cancellationToken) =>
        IncomeTaxReturnFiling.FileAsync(request.Model, AssessedReturn.Direct, _unitOfWork, _userContext, _logger, cancellationToken);
}

/// <summary>
/// Files dual returns, where the tax already deducted is credited against the tax payable.
/// </summary>
internal sealed class ProcessTaxpayerDualTaxReturnCommandHandler : ICommandHandler<ProcessTaxpayerDualTaxReturnCommand, Response<GenerateInvoiceResponse>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly ILogger<ProcessTaxpayerDualTaxReturnCommandHandler> _logger;

    public ProcessTaxpayerDualTaxReturnCommandHandler(IUnitOfWork unitOfWork, IUserContext userContext, ILogger<ProcessTaxpayerDualTaxReturnCommandHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _logger = logger;
    }

    public Task<ErrorOr<Response<GenerateInvoiceResponse>>> Handle(ProcessTaxpayerDualTaxReturnCommand request, CancellationToken cancellationToken) =>
        IncomeTaxReturnFiling.FileAsync(request.Model, AssessedReturn.Dual, _unitOfWork, _userContext, _logger, cancellationToken);
}
