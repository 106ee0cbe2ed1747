/*
 * Query record carrying a tax year text and expecting Form A return rows wrapped in a Response.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.AllFormAReturn;

public record GetAllFormAReturnListQuery(string taxYear) : IQuery<Response<IQueryable<EmployerFormAReturnsDto>>>;
