/*
 * Names a pending individual taxpayer by contact email for disapproval, with the reason that must
 * accompany it.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Payers.DisapproveIndividual;

public class DisapproveIndividualCommand : ICommand<MessageClass>
{
    public string ContactEmail { get; set; }
    public string Reason { get; set; }
}
