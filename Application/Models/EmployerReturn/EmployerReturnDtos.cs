/*
 * Result shapes for employer returns: a return header with its file name and creation time, a
 * per-year count and total of annual returns, and one staff line of a monthly return.
 */
namespace Application.Models.EmployerReturn;

public class EmployerReturnsDto
{
    public long Id { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    public decimal? TotalAmount { get; set; }
    public string ReturnFileName { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class AnnualReturnsSummaryDto
{
    public int? TaxYear { get; set; }
    public int ReturnCount { get; set; }
    public decimal? TotalAmount { get; set; }
}

/// <summary>
/// MonthlyReturnLookup.DetailLine fills every property here from the EmployerMonthlyReturnDetails
/// column of the same name.
/// </summary>
public class EmployerMonthlyReturnDetailsDto
{
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public decimal? TotalMonthIncome { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TotalDeductions { get; set; }
    public decimal? Reliefs { get; set; }
    public decimal? TaxPayable { get; set; }
    public decimal? NetTax { get; set; }
}
