/*
 * Command to refuse a pending tax agent registration. It carries the user id and a reason, which
 * the handler requires.
 */
using Application.Abstractions.Messaging;
using Application.Helper;

namespace Application.Handlers.Commands.TaxAgent.DisapproveTaxAgent;

public class DisapproveTaxAgentCommand : ICommand<Response<string>>
{
    public string AdhocRegID { get; set; }
    public string Reason { get; set; }
}
