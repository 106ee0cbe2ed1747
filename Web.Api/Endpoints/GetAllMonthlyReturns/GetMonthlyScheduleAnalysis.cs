/*
 * Maps an authorized, version-1 POST endpoint that binds the request body directly to
 * GetMonthlyScheduleAnalysisQuery and sends it through MediatR. It returns the single
 * MonthlyScheduleAnalysisDto, or a problem response built from the failed result.
 */
using Application.Handlers.Queries.GetMonthlyReturnAnalysis;
using Application.Models.MonthlyReturn;
using Asp.Versioning;
using ErrorOr;
using MediatR;
using Web.Api.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.GetAllMonthlyReturns
{
    public class GetMonthlyScheduleAnalysis : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // The {version:apiVersion} route segment resolves only to 1, taken from the version
            // set built in the chained calls.
            app.MapPost("api/v{version:apiVersion}/get-monthly-schedule-analysis", async ([FromBody] GetMonthlyScheduleAnalysisQuery request, ISender sender, CancellationToken cancellationToken) =>
            {
                // There is no separate request DTO and no load-options shaping here, so the body's
                // JSON must match the query's own properties.
                ErrorOr<MonthlyScheduleAnalysisDto> result = await sender.Send(request, cancellationToken);

                return result.MatchWithValue(
                                  data => Results.Ok(data),
                                  _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result)
                              );

            })


            .RequireAuthorization()
            .WithName("GetMonthlyScheduleAnalysis")
            .WithTags("AdminReturns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1))
            .Build())
            .MapToApiVersion(1);

        }
    }
}
