/*
 * Sets whether the payer with this UTIN is a financial institution.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.UpdateIsFinancialInstitution;

public class UpdateIsFinancialInstitutionCommand : ICommand<MessageClass>
{
    public string PayerUtin { get; set; }
    public bool IsFinancialInstitution { get; set; }
}
