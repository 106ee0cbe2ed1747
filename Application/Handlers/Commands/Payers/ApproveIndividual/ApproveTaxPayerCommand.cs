/*
 * Names a pending individual taxpayer by contact email for approval, with an optional phone number
 * to register.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Payers.ApproveIndividual;

public class ApproveTaxPayerCommand : ICommand<MessageClass>
{
    public string ContactEmail { get; set; }
    public string ContactPhoneNo { get; set; }
}
