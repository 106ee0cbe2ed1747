/*
 * Maps a version-1 POST endpoint that requires authorization and returns the detail of one monthly
 * return. It copies the body's tax year, returns id, month, tax agent name and tax agent UTIN into
 * a MediatR query. The single DTO that comes back is returned as 200 OK, and an error result
 * becomes a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetDisplayAllMonthlyReturns;
using Application.Models;
using DevExtreme.AspNet.Mvc;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetAllMonthlyReturns;
public class GetAllMonthlyReturnsDetails : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {

        app.MapPost("api/v{version:apiVersion}/get-monthly-returns-details", async (
                [FromBody] MonthlyReturnsDetailsDto request,
                ISender sender,
                CancellationToken cancellationToken
            ) =>
            {
                // Each request field maps one-to-one onto the query, so a field added to
                // MonthlyReturnsDetailsDto must also be copied here or the handler never receives
                // it.
                GetMonthlyDetailsReturnsQuery query = new GetMonthlyDetailsReturnsQuery
                {
                    TaxYear = request.TaxYear,
                    EmployerReturnsId = request.EmployerReturnsId,
                    Month = request.Month,
                    TaxAgentName = request.TaxAgentName,
                    TaxAgentUtin = request.TaxAgentUtin,

                };

                ErrorOr<MonthlyReturnResponseDto> result =
                    await sender.Send(query, cancellationToken);

                // No DevExtreme load options apply here because the handler yields one object, not
                // a queryable, so the success branch returns it directly.
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    errors => CustomResults.Problem(result));
            })
            .WithTags("AdminReturns")
            .WithName("GetMonthlyReturnsDetails") 
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .Produces(StatusCodes.Status200OK)
                    .RequireAuthorization() // Ensures authorization at the root
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);

    }
}
