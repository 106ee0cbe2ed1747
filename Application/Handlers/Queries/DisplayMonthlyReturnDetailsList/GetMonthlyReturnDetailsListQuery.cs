/*
 * Carries the month as text and the tax agent UTIN whose monthly return detail lines the handler
 * lists.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.DisplayMonthlyReturnDetailsList;

public class GetMonthlyReturnDetailsListQuery : IQuery<Response<IQueryable<EmployerMonthlyReturnDetailsDto>>>
{
    public string selectedMonth { get; set; }
    public string taxAgentUtin { get; set; }
}
