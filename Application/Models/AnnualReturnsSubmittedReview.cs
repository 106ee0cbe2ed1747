/*
 * One row of the submitted annual returns review: the return id, agent and tax year, and the
 * payment code. It also holds address and salutation fields, review and letter-printed flags,
 * amount figures held as text rather than decimals, and a late fine flag.
 */
namespace Application.Models;

public class AnnualReturnsSubmittedReview
{
    public long EmployerReturnsId { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    public string PaymentCode { get; set; }
    public int TaxAgentCount { get; set; }
    public string CourtesyTitle { get; set; }
    public string HouseNumber { get; set; }
    public string Area { get; set; }
    public string City { get; set; }
    public string Salutation { get; set; }
    public bool? IsReviewLetterPrinted { get; set; }
    public bool? IsReviewed { get; set; }
    public string GrossIncome { get; set; }
    public string TaxPayable { get; set; }
    public string TaxRemitted { get; set; }
    public string TaxDeducted { get; set; }
    public string UnderDeduction { get; set; }
    public string UnderRemittance { get; set; }
    public string TotalLiability { get; set; }
    public string VerifiedAmountPaid { get; set; }
    public bool IsLateFine { get; set; }
}
