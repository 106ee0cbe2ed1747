/*
 * Carries an employer's data form for one tax year: organisation identity and contacts,
 * registration numbers, chief executive, consultant and director names. TaxYear is not nullable,
 * so an omitted year arrives as 0; Directors starts as an empty list.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.SubmitEmployerDataForm;

public class SubmitEmployerAnnualReturnCommand : ICommand<MessageClass>
{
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
    public List<string> Directors { get; set; } = new();
}
