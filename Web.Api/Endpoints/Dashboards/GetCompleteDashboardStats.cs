 /*
  * Serves dashboard statistics for a tax agent through a versioned GET endpoint that requires
  * authorization. It sends the agent reference number from the query string to MediatR and answers
  * with either 200 and the data or a problem response.
  */
 using Application.Handlers.Queries.DashBoard.GetCompleteDashboardStatistics;

using MediatR;

using Microsoft.AspNetCore.Diagnostics;

using SharedKernel;

using Web.Api.Extensions;

namespace Web.Api.Endpoints.Dashboards;

public class GetCompleteDashboardStats : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/dashboards/get-complete-dashboard-stats", async (string taxAgentRefNumber, ISender sender, CancellationToken cancellationToken) =>
        {
            GetCompleteDashboardStatisticsQuery query = new()
            {
                TaxAgentRefNumber = taxAgentRefNumber
            };
            var result = await sender.Send(query, cancellationToken);
            return result.MatchWithValue(data => Results.Ok(data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        })
        .WithName("GetCompleteDashboardStats")
        .RequireAuthorization()
        .Produces<MessageClass>(200)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithTags("Dashboard")
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
