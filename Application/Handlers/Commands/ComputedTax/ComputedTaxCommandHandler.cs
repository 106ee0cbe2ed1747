/*
 * Computes personal income tax on request without reading or writing storage; TaxFiscalPeriod and
 * PayerUtin are not used.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.TaxCompute;
using ErrorOr;
using SharedKernel;

namespace Application.Handlers.Commands.ComputedTax;

internal sealed class ComputedTaxCommandHandler : ICommandHandler<ComputedTaxCommand, Response<TaxComputeResponseDto>>
{
    public Task<ErrorOr<Response<TaxComputeResponseDto>>> Handle(ComputedTaxCommand request, CancellationToken cancellationToken)
    {
        decimal[] reliefs = [request.HealthInsurance, request.HousingFund, request.LifeAssurance, request.Pension, request.Gratuity];
        // The arms are tried in order, so a NoOfMonths of 0 or 13 is reported even when amounts
        // are negative too. Valid input such as gross 500,000, other 100,000 and reliefs summing
        // to 50,000 over 12 months reaches Compute as 600,000, 50,000 and 12.
        ErrorOr<Response<TaxComputeResponseDto>> result = request switch
        {
            { NoOfMonths: < 1 or > 12 } => Errors.Common.Validation("Tax.InvalidMonths", "The number of months must be from 1 to 12."),
            _ when request.GrossIncome < 0 || request.OtherTaxableIncome < 0 || reliefs.Any(r => r < 0) =>
                Errors.Common.Validation("Tax.NegativeAmount", "Income and reliefs cannot be negative."),
            // Other taxable income is taxed with the gross income.
            _ => Response<TaxComputeResponseDto>.Success(PersonalIncomeTax.Compute(request.GrossIncome + request.OtherTaxableIncome, reliefs.Sum(), request.NoOfMonths))
        };
        // Nothing here awaits, so the result is returned as an already completed task.
        return Task.FromResult(result);
    }
}
