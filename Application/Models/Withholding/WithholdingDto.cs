/*
 * Withholding-tax shapes: a short listing row, a summary per agent, year and month with a staff
 * count and total, and per-beneficiary detail lines. TaxYear and MonthName are strings here,
 * unlike the stored return's numeric MonthId.
 */
namespace Application.Models.Withholding;

public class WithholdingDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxYear { get; set; }
    public string MonthName { get; set; }
    public DateTime CreatedOn { get; set; }
}

public class WithholdingResponse
{
    public string WhtTransReferenceNumber { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public string TaxYear { get; set; }
    public string MonthName { get; set; }
    public int StaffCount { get; set; }
    /// <summary>
    /// Nullable, so a summary can carry null rather than zero when no amounts exist.
    /// </summary>
    public decimal? TotalWhtAmount { get; set; }
    public DateTime CreatedOn { get; set; }
}

public class WithholdingReturnDetailDto
{
    public string BeneficiaryName { get; set; }
    public string BeneficiaryTin { get; set; }
    public string TransactionNature { get; set; }
    public DateTime? TransactionDate { get; set; }
    public decimal? TransactionAmount { get; set; }
    public decimal? WhtRate { get; set; }
    public decimal? WhtAmount { get; set; }
}
