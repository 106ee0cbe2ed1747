/*
 * An employer's data form for one tax year, with organisation, contact, CEO and registration
 * details and a list of directors. Each director row points back to its form through
 * EmployerDataFormId.
 */
using SharedKernel;

namespace Domain.Application.Entities.Employer;

public class EmployerDataForm : Entity<long>
{
    /// <summary>
    /// A non-nullable int, unlike the int? on the return entities, so a form whose year was never
    /// set holds 0.
    /// </summary>
    public int TaxYear { get; set; }
    public string OrganizationName { get; set; }
    public string OrganizationUtin { get; set; }
    public string OrganizationAddress { get; set; }
    public string EmailAddress { get; set; }
    public string BusinessTelephone { get; set; }
    public string NatureOfBusiness { get; set; }
    public string ContactPersonName { get; set; }
    public string ContactPersonPhone { get; set; }
    public string CEOName { get; set; }
    public string TaxConsultantInfo { get; set; }
    public string PAYERegistrationNo { get; set; }
    public string CACRegistrationNo { get; set; }
    /// <summary>
    /// Starts empty, so directors can be added without a null check.
    /// </summary>
    public List<EmployerDataFormDirectors> Directors { get; set; } = new();
}

public class EmployerDataFormDirectors
{
    /// <summary>
    /// The director's key is its own property, since this class does not derive from Entity.
    /// </summary>
    public long EmployerDataFormDirectorsId { get; set; }
    public long EmployerDataFormId { get; set; }
    public string DirectorName { get; set; }
    public string CreatedBy { get; set; }
    public string ModifiedBy { get; set; }
}
