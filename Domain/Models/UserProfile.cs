/*
 * Describes a user's profile: identity and role ids, names, contact details, merchant and state,
 * taxpayer and agent reference numbers, and activation and password-change flags. Email is a
 * required member, so every object initializer must set it; non-nullable strings default to empty,
 * and the optional ones are declared nullable.
 */
namespace Domain.Models
{
    public class UserProfile
    {
        public string Id { get; set; } = string.Empty;
        public string? IdentityId { get; set; }
        public string? PayerUtin { get; set; }
        public required string Email { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string? LastName { get; set; }
        public string? ProfilePicture { get; set; }
        public string RoleId { get; set; } = string.Empty;
        public string? RoleName { get; set; }
        public string MerchantCode { get; set; } = string.Empty;
        public string StateName { get; set; } = string.Empty;
        public bool IsAccountActivated { get; set; }
        public bool MustChangePassword { get; set; }
        public string? TaxPayerReferenceNo { get; set; }
        public string? TaxAgentReferenceNo { get; set; }
        public string? PhoneNumber { get; set; }
    }
}
