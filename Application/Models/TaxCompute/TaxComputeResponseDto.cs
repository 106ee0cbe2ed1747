/*
 * Result of a tax computation: gross income, reliefs, taxable income, and the annual, payable and
 * monthly tax as decimals.
 */
namespace Application.Models.TaxCompute;

public class TaxComputeResponseDto
{
    public decimal GrossIncome { get; set; }
    public decimal ConsolidatedRelief { get; set; }
    public decimal TotalRelief { get; set; }
    public decimal TaxableIncome { get; set; }
    public decimal AnnualTax { get; set; }
    public decimal TaxPayable { get; set; }
    public decimal MonthlyTax { get; set; }
}
