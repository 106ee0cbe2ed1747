/*
 * Exposes an authorised POST route that lists fiscal periods for the request's TransType through a
 * MediatR query. When the body carries DevExtreme LoadOptions, DataSourceLoader applies them to
 * the returned data. Otherwise the data is sent back unchanged. CustomResults turns a failed query
 * result into a problem response.
 */
using Application.Handlers.Queries.FiscalPeriods;
using Application.Models;
using DevExtreme.AspNet.Data;
using MediatR;
using Web.Api.Extensions;
using A = Application.Abstractions.ExceptionHandlers;

namespace Web.Api.Endpoints.FiscalPeriods;

public sealed class GetFiscalPeriods : IEndpoint
{

    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/fiscal-periods/get-active-fiscal-periods", async ([FromBody] FiscalPeriodRequest request, ISender sender, CancellationToken cancellationToken) =>
        {
            // Only TransType reaches the query; LoadOptions are applied afterwards to the data the
            // query returns.
            var query = new GetFiscalPeriodQuery(request.TransType);

            var result = await sender.Send(query, cancellationToken);

            if (request.LoadOptions != null)
            {
                return result.MatchWithValue(
              data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)), _ => A.CustomResults.Problem(result));

            }
            return result.MatchWithValue(data => Results.Ok(data.Data),

                _ => A.CustomResults.Problem(result));
        })
            .RequireAuthorization()
            .WithTags("Assessment")
            .WithName("GetActiveFiscalPeriods")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
