/*
 * Returns the annual returns summary to a client in one of two shapes. The query carries no
 * filters, so the handler fetches the whole set. Any DevExtreme filtering, sorting or paging named
 * in the body's LoadOptions is applied here, after the query returns.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.AnnualReturnsSummary;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;
using DevExtreme.AspNet.Data;

namespace Web.Api.Endpoints.AnnualReturn;

public class GetAnnualReturnsSummary : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) =>
       app.MapPost("api/v{version:apiVersion}/get-annual-returns-summary", async (
            [FromBody] EmployerReturnRequestDto request,
            ISender sender, CancellationToken cancellationToken) =>
       {
               // The body does not feed the query, so every call fetches the same full summary
               // set.
               var query = new GetAllAnnualReturnsSummaryQuery();
               var result = await sender.Send(query, cancellationToken);
               // With no LoadOptions the raw data list is returned as it is. With them,
               // DataSourceLoader shapes the list first.
               if (request.LoadOptions is not null)
                {
                    return result.MatchWithValue(
                            data =>
                            {
                                // DataSourceLoader.Load returns a load result object rather than
                                // the bare list, so the client sees a different response shape in
                                // this branch.
                                return Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions));
                            },
                            _ => result.Problem()
                        );
                }
               else
               {
                    // A failed result gives the same problem response in both branches.
                    return result.MatchWithValue(
                            data => Results.Ok(data.Data),
                            _ => result.Problem()
                        );
                }

           })
         .RequireAuthorization()
            .WithName("AnnualReturnSummary")
         .WithTags("Returns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .MapToApiVersion(1);
}
