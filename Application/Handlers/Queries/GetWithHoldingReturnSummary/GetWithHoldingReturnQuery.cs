/*
 * Carries the tax year, tax agent UTIN and financial flag for a query answered with a Response
 * wrapping a queryable set of withholding returns.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.Withholding;
using ErrorOr;
using MediatR;

namespace Application.Handlers.Queries.GetWithHoldingReturnSummary;

public class GetWithHoldingReturnQuery : IQuery<Response<IQueryable<WithholdingResponse>>>
{
    public required string taxYear { get; set; }
    public required string taxAgentUtin { get; set; }
    public required bool? isFinancial { get; set; }
}
