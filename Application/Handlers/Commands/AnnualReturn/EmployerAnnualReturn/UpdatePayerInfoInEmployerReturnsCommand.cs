/*
 * Carries the payer UTIN and tax year that select an annual return, and the contact details and
 * verified amount written over it; Number becomes the return's house number.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.EmployerAnnualReturn;

public class UpdatePayerInfoInEmployerReturnsCommand : ICommand<MessageClass>
{
    public string PayerUtin { get; set; }
    public int? TaxYear { get; set; }
    public string CourtesyTitle { get; set; }
    public string Area { get; set; }
    public string City { get; set; }
    public string Number { get; set; }
    public string Salutation { get; set; }
    public decimal? VerifiedAmountPaid { get; set; }
}
