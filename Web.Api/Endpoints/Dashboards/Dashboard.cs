/*
 * Exposes dashboard statistics over HTTP. A POST body carrying a payer identifier becomes a
 * GetDashBoardStatsQuery, which is dispatched through ISender. The handler's result becomes either
 * a 200 response with the stats or a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.DashBoard.GetDashBoardStats;
using Application.Models.DashboardDtos;
using Web.Api.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.Dashboards;

internal sealed class Dashboard : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/dashboards/get-dashboard-stats", async ([FromBody] GetDashBoardRequest request, ISender sender) =>
        {
            var query = new GetDashBoardStatsQuery(request.PayerUtin);
            var result = await sender.Send(query);

            // The failure lambda ignores its argument and passes the whole result, so
            // CustomResults.Problem reads the error from the result itself.
            return result.MatchWithValue(
                data => Results.Ok(data),
                _ => CustomResults.Problem(result));
        })
        .WithTags("Dashboard")
        .WithName("GetDashboardStats")
        .RequireAuthorization()
        .Produces<DashboardResponseDto>()
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1);
    }
}
