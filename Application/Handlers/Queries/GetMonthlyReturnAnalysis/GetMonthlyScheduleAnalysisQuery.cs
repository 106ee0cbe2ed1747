/*
 * Asks for the totals of one month's monthly schedule for a tax agent, with an optional tax year.
 */
using Application.Abstractions.Messaging;
using Application.Models.MonthlyReturn;

namespace Application.Handlers.Queries.GetMonthlyReturnAnalysis;

public class GetMonthlyScheduleAnalysisQuery : IQuery<MonthlyScheduleAnalysisDto>
{
    public string TaxAgentUtin { get; set; }
    public int? TaxYear { get; set; }
    public string SelectedMonth { get; set; }
}
