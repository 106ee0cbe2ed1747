/*
 * Command to approve a pending tax agent registration. AdhocRegID is the user id that the handler
 * passes to FindByIdAsync.
 */
using Application.Abstractions.Messaging;
using Application.Helper;

namespace Application.Handlers.Commands.TaxAgent.ApproveTaxAgent;

public class ApproveTaxAgentCommand : ICommand<Response<string>>
{
    public string AdhocRegID { get; set; }
}
