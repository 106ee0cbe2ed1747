/*
 * Declares two Form A queries with the same result type: one with no input, covering every year,
 * and one carrying a single tax year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.AllFormAReturn;

public record GetAllFormAReturnsSummaryQuery : IQuery<Response<IQueryable<EmployerFormAReturnsDto>>>;

public class GetAllAnnualFormAReturnQuery : IQuery<Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public string taxYear { get; set; }
}
