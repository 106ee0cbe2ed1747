/*
 * A filed employer return: the agent, year and return type, the batch, amounts, address lines,
 * review flags and the stored file's path and name.
 */
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerReturns : Entity<long>
{
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    /// <summary>
    /// Holds a plain number rather than the ReturnTypes enum, so any mapping is left to its
    /// readers.
    /// </summary>
    public int? ReturnType { get; set; }
    public string BatchId { get; set; }
    public decimal? TotalAmount { get; set; }
    public string PaymentCode { get; set; }
    /// <summary>
    /// Kept apart from TotalAmount, so the amount due and the amount confirmed as paid can differ.
    /// </summary>
    public decimal? VerifiedAmountPaid { get; set; }
    public string CourtesyTitle { get; set; }
    public string Salutation { get; set; }
    public string HouseNumber { get; set; }
    public string Area { get; set; }
    public string City { get; set; }
    public bool? IsReviewed { get; set; }
    public bool? IsReviewLetterPrinted { get; set; }
    public bool? WorkedOn { get; set; }
    public string ReturnFilePath { get; set; }
    public string ReturnFileName { get; set; }
    public bool? IsDeleted { get; set; }
}
