/*
 * Maps a POST endpoint, restricted to authorized callers and API version 1, that returns a summary
 * of Form A returns through a MediatR query. The query takes no arguments, so the request body is
 * read only for its optional DevExtreme load options. Those options decide whether the data is
 * shaped or returned as is. A failed result becomes a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.AllFormAReturn;
using Application.Models;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AllFormAReturn;

public sealed class AllFormAReturnSummary : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-formA-return-summary", async (
               [FromBody] GetAllFormAReturnSummary request,
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                // Nothing from the request body reaches this query. The body is consulted only for
                // LoadOptions below.
                var query = new GetAllFormAReturnsSummaryQuery();
                var result = await sender.Send(query, cancellationToken);

                // This branch works the same way as in the list endpoint. With options, the data
                // is run through DataSourceLoader; otherwise it is returned raw. A failed result
                // gives a problem response on both paths.
                if (request.LoadOptions is not null)
                {
                    return result.MatchWithValue(
                        data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
                        _ => result.Problem());
                }
                else
                {
                    return result.MatchWithValue(
                        data => Results.Ok(data.Data),
                        _ => result.Problem());
                }


            })
            .RequireAuthorization()
            .WithName("FormAReturn")
            .WithTags("Returns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1);
    }
}
