/*
 * Asks for the monthly return summaries of a tax year, optionally for one tax agent; a missing
 * year means the current year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.GetMonthlyReturnSummary;

public class GetMonthlyReturnSummaryQuery : IQuery<Response<IQueryable<EmployerMonthlyReturnsDto>>>
{
    public int? TaxYear { get; set; }
    public string TaxAgentUtin { get; set; }
}
