/*
 * Request shapes for three monthly return reads: one year's list, one return's details, and one
 * month's analysis; the handlers parse the text years themselves.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.GetDisplayAllMonthlyReturns;

public class GetAllMonthlyReturnsQuery : IQuery<Response<IQueryable<EmployerMonthlyReturnsDto>>>
{
    public string taxYear { get; set; }
}

public class GetMonthlyDetailsReturnsQuery : IQuery<MonthlyReturnResponseDto>
{
    public int? TaxYear { get; set; }
    /// <summary>
    /// When above zero, this alone picks the return; otherwise Month, TaxYear and TaxAgentUtin do.
    /// </summary>
    public long? EmployerReturnsId { get; set; }
    public string Month { get; set; }
    public string TaxAgentName { get; set; }
    public string TaxAgentUtin { get; set; }
}

public class GetDisplayMonthlyReturnAnalysisListQuery : IQuery<Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public string taxYear { get; set; }
    public string selectedMonth { get; set; }
}
