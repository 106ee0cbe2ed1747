/*
 * Branding and contact settings for one merchant and its state: codes, names, images, CSS classes,
 * addresses, emails, phones, URLs and status flags.
 */
namespace Domain.Application.Entities.Merchants;

public class Merchant
{
    /// <summary>
    /// Merchant does not derive from Entity, so this property is its key.
    /// </summary>
    public int MerchantId { get; set; }
    public string InstitutionCode { get; set; }
    public string MerchantCode { get; set; }
    public string MerchantName { get; set; }
    public string MerchantImage { get; set; }
    public string MerchantWebsite { get; set; }
    public string BackGroundColour { get; set; }
    public string ButtonCssClass { get; set; }
    public string TitleCssClass { get; set; }
    public string PhoneNumber { get; set; }
    /// <summary>
    /// Nullable, unlike the string state fields, which simply stay null when unset.
    /// </summary>
    public int? StateId { get; set; }
    public string StateCode { get; set; }
    public string StateFullName { get; set; }
    public string StateAddress { get; set; }
    public string StateAddress2 { get; set; }
    public string StateEmail { get; set; }
    public string StateFooter { get; set; }
    public string StateLoginImg { get; set; }
    public string StateLogo { get; set; }
    public string StatePhone { get; set; }
    public string StatePhone1 { get; set; }
    public string StateUrlName { get; set; }
    public string StateWebSite { get; set; }
    public string Urlcode { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// IsActive and IsDeleted are separate flags; neither one sets the other.
    /// </summary>
    public bool IsDeleted { get; set; }
    public string Createdby { get; set; }
    /// <summary>
    /// Has no default, unlike User.CreatedAt, so it stays DateTime.MinValue unless it is set.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}
