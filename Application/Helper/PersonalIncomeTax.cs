/*
 * Computes yearly personal income tax from gross income and extra reliefs. It applies a
 * consolidated relief, six graduated bands and a 1% minimum tax.
 */
using Application.Models.TaxCompute;

namespace Application.Helper;

// The one personal income tax rule: every job that computes tax calls Compute.
public static class PersonalIncomeTax
{
    private static readonly (decimal Width, decimal Rate)[] Bands =
    [
        (300_000m, 0.07m), (300_000m, 0.11m), (500_000m, 0.15m), (500_000m, 0.19m), (1_600_000m, 0.21m), (decimal.MaxValue, 0.24m)
    ];

    // grossIncome and reliefs are yearly figures; the tax payable covers the months given.
    public static TaxComputeResponseDto Compute(decimal grossIncome, decimal reliefs, int months = 12)
    {
        // Example: a gross of 3,000,000 gives a relief of 200,000 + 600,000 = 800,000 and a
        // taxable income of 2,200,000. The bands then give 21,000 + 33,000 + 75,000 + 95,000 +
        // 126,000 = 350,000 annual tax.
        var consolidatedRelief = Math.Max(200_000m, grossIncome * 0.01m) + grossIncome * 0.2m;
        var taxableIncome = Math.Max(0m, grossIncome - consolidatedRelief - reliefs);
        decimal bandedTax = 0m, remaining = taxableIncome;
        foreach (var (width, rate) in Bands)
        {
            var portion = Math.Min(remaining, width);
            bandedTax += portion * rate;
            remaining -= portion;
        }

        // The tax never falls below 1% of gross: a gross of 240,000 has zero taxable income yet
        // owes 2,400.
        var annualTax = Math.Round(Math.Max(bandedTax, grossIncome * 0.01m), 2);
        // With 350,000 annual tax and 6 months, MonthlyTax is 29,166.67 and TaxPayable is 175,000.
        return new TaxComputeResponseDto
        {
            GrossIncome = grossIncome,
            ConsolidatedRelief = consolidatedRelief,
            TotalRelief = consolidatedRelief + reliefs,
            TaxableIncome = taxableIncome,
            AnnualTax = annualTax,
            MonthlyTax = Math.Round(annualTax / 12, 2),
            TaxPayable = Math.Round(annualTax * months / 12, 2)
        };
    }
}
