/*
 * Payer details to change, found by UTIN. A null name or phone field leaves that stored value as
 * it is.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.UpdateViewPayerInfo;

public class UpdateViewPayerInfoCommand : ICommand<MessageClass>
{
    public string PayerUtin { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PhoneNumber { get; set; }
}
