/*
 * Asks for a tax computation from income, five reliefs, the months covered, a fiscal period and a
 * payer UTIN, answered with a TaxComputeResponseDto.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.TaxCompute;

namespace Application.Handlers.Commands.ComputedTax;

public record ComputedTaxCommand(decimal GrossIncome, decimal OtherTaxableIncome, int NoOfMonths, string TaxFiscalPeriod, decimal HealthInsurance, decimal HousingFund, decimal LifeAssurance, decimal Pension, decimal Gratuity, string PayerUtin) : ICommand<Response<TaxComputeResponseDto>>;
