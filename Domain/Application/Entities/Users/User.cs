/*
 * The application user: the Identity user plus names, payer UTIN, merchant and state details,
 * status flags, reference numbers and a creation time.
 */
using Microsoft.AspNetCore.Identity;

namespace Domain.Application.Entities.Users;

public class User : IdentityUser
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    /// <summary>
    /// ServiceScheduler matches this against a return's agent UTIN, and TokenProvider puts it in
    /// the utin claim.
    /// </summary>
    public string PayerUtin { get; set; }
    public string ProfilePicture { get; set; }
    public string MerchantCode { get; set; }
    public string StateName { get; set; }
    public bool IsAccountActivated { get; set; }
    public bool MustChangePassword { get; set; }
    public bool IsFinancialInstitution { get; set; }
    public string TaxPayerReferenceNo { get; set; }
    public string TaxAgentReferenceNo { get; set; }
    public string SecretKey { get; set; }
    public string DisapprovalReason { get; set; }
    public string EmployerReferenceNo { get; set; }
    /// <summary>
    /// Set to the UTC time when the object is constructed; a value loaded from the database
    /// replaces it.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
