/*
 * Names the tax year and, for callers without a UTIN, the payer whose annual return is withdrawn.
 */
using Application.Abstractions.Messaging;

namespace Application.Handlers.Commands.AnnualReturn.WithdrawSubmittedAnnualReturn;

public class WithdrawSubmittedAnnualReturnByYearCommand : ICommand<string>
{
    public string TaxAgentUtin { get; set; }
    public int? TaxYear { get; set; }
}
