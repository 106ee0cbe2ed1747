/*
 * Declares a query carrying a tax year and month as strings, answered with a response wrapping
 * queryable EmployerFormAReturnsDto rows.
 */
using Application.Abstractions.Messaging;
using Application.Models;
using ErrorOr;
using Microsoft.AspNetCore.Http;

namespace Application.Handlers.Queries.AllFormAReturn
{
    public record GeAllFormAReturnDetailsQuery(string taxYear,string selectedMonth) : IQuery<Helper.Response<IQueryable<EmployerFormAReturnsDto>>>;
}
