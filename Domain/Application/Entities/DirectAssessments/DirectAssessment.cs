/*
 * Direct assessment record for a payer UTIN and tax year, tracking the assessed amount against the
 * total paid, the previous assessment and count, approval and processing flags, comments and the
 * JSON payload kept for sending.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SharedKernel;

namespace Domain.Application.Entities.DirectAssessments;

public class DirectAssessment : Entity<int>
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public string PaymentCode { get; set; }
    /// <summary>
    /// [Key] makes AssessmentNumber the primary key in place of an integer Id.
    /// </summary>
    [Key]
    public string AssessmentNumber { get; set; }
    public string PayerUtin { get; set; }
    public string TaxYear { get; set; }
    public bool IsAssessmentRepositoryUpdated { get; set; }
    public bool? IsApproved { get; set; }
    public decimal Amount { get; set; }
    public decimal TotalAmountPaid { get; set; }
    public string PreviousAssessment { get; set; }
    public int AssessmentCount { get; set; }
    public DateTime ModifiedOn { get; set; }
    /// <summary>
    /// Defaults to the UTC time the object is constructed, not the time it is saved.
    /// </summary>
    public DateTime AddedOn { get; set; } = DateTime.UtcNow;
    public bool IsTaxSmartProcessCompleted { get; set; }
    public string SelfServiceComment { get; set; }
    public string TaxSmartComment { get; set; }
    public string JsonToSentToTaxSmart { get; set; }
}
