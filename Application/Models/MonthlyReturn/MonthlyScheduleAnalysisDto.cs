/*
 * Totals of a monthly schedule: the staff count and the sums of income, tax deducted, tax payable
 * and net tax.
 */
namespace Application.Models.MonthlyReturn;

public class MonthlyScheduleAnalysisDto
{
    public int StaffCount { get; set; }
    public decimal TotalIncome { get; set; }
    public decimal TotalTaxDeducted { get; set; }
    public decimal TotalTaxPayable { get; set; }
    public decimal TotalNetTax { get; set; }
}
