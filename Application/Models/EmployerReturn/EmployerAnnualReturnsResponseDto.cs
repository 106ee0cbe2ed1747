/*
 * Target of AnnualReturnLines.ToDto: one staff line of an annual return, with every property
 * filled from the EmployerAnnualReturns column of the same name.
 */
namespace Application.Models.EmployerReturn;

public class EmployerAnnualReturnsResponseDto
{
    public long Id { get; set; }
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public int? TaxYear { get; set; }
    public decimal? TotalIncome { get; set; }
    public decimal? TaxPayable { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TaxRemitted { get; set; }
    public bool? IsApproved { get; set; }
}
