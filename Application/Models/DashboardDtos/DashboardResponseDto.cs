/*
 * Dashboard totals: a count of returns for each return type plus direct assessments, and the total
 * tax remitted as a decimal.
 */
namespace Application.Models.DashboardDtos;

public class DashboardResponseDto
{
    public int AnnualReturnCount { get; set; }
    public int FormAReturnCount { get; set; }
    public int MonthlyReturnCount { get; set; }
    public int WithholdingReturnCount { get; set; }
    public int DirectAssessmentCount { get; set; }
    public decimal TotalTaxRemitted { get; set; }
}
