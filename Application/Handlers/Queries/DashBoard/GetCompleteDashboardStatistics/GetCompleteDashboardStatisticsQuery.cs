/*
 * Carries the reference number by which the dashboard handler finds a tax agent's UTIN.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Queries.DashBoard.GetCompleteDashboardStatistics;

public class GetCompleteDashboardStatisticsQuery : IQuery<MessageClass>
{
    public string TaxAgentRefNumber { get; set; }
}
