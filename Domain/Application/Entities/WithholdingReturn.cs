/*
 * One withholding-tax transaction line of a return: agent, year, month id, beneficiary, nature,
 * amount, rate and withheld amount, plus the uploaded file's location.
 */
using SharedKernel;

namespace Domain.Application.Entities;

public class WithholdingReturn : Entity<long>
{
    public string WhtTransReferenceNumber { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    /// <summary>
    /// A string here, while EmployerReturns uses int?, so filtering across the two needs a
    /// conversion.
    /// </summary>
    public string TaxYear { get; set; }
    public int? MonthId { get; set; }
    public bool IsFinancial { get; set; }
    public string BeneficiaryName { get; set; }
    public string BeneficiaryTin { get; set; }
    public string TransactionNature { get; set; }
    public DateTime? TransactionDate { get; set; }
    public decimal? TransactionAmount { get; set; }
    public decimal? WhtRate { get; set; }
    public decimal? WhtAmount { get; set; }
    public string ReturnFilePath { get; set; }
    public string ReturnFileName { get; set; }
    public bool? IsDeleted { get; set; }
}
