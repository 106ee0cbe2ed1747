/*
 * Exposes a versioned, authorized POST that returns all annual Form A returns for a tax year. The
 * tax year from the body is wrapped in a query and sent through MediatR. The handler's Data
 * collection is either shaped by DevExtreme load options, when the client supplies them, or
 * returned whole. A failed result becomes a problem response.
 */
using System.Threading;
using Application.Handlers.Queries.AllFormAReturn;
using Application.Helper;
using Application.Models;
using Asp.Versioning.Conventions;
using DevExtreme.AspNet.Data;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AllFormAReturn;

public class GetAllAnnualFormAReturn : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-all-annual-formA-return", async (
         [FromBody] GetAllFormAReturnsList request, ISender sender,
         CancellationToken cancellationToken) =>
        {
            var query = new GetAllAnnualFormAReturnQuery
            {
                taxYear = request.taxYear
            };
            
            var result = await sender.Send(query, cancellationToken);
            
            // When options are present, DataSourceLoader.Load applies the client's filtering,
            // sorting, paging and grouping to data.Data before it is serialized. Without them the
            // full list is sent.
            if (request.LoadOptions is not null)
            {
                return result.MatchWithValue(data => Results.Ok(
                    DataSourceLoader.Load(data.Data, request.LoadOptions)), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            }

            return result.MatchWithValue(data => Results.Ok(data.Data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        })
            .WithName("AllAnnualFormAReturn")
            .WithTags("AdminReturns").RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
