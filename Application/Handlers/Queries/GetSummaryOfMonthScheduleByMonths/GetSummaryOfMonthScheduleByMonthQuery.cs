/*
 * Asks for the latest monthly return summary of a tax agent for one selected month.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Queries.GetSummaryOfMonthScheduleByMonths;

public record GetSummaryOfMonthScheduleByMonthQuery(string taxAgentUtin, string selectedMonth) : IQuery<MessageClass>;
