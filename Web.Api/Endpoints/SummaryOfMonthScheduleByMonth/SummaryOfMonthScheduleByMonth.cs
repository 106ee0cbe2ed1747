/*
 * Maps an authorized, version-1 POST endpoint that turns a request body holding a tax agent
 * identifier and a selected month into a MediatR query. It returns 200 with the resulting message
 * or a problem response.
 */
using Application.Handlers.Queries.GetSummaryOfMonthScheduleByMonths;
using Application.Models;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.SummaryOfMonthScheduleByMonth
{

    public class SummaryOfMonthScheduleByMonth : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // The apiVersion route segment is bound through the version set attached below, which
            // declares only version 1, so the path resolves under api/v1.
            app.MapPost("api/v{version:apiVersion}/get-summary-of-month-schedule-by-month", async (
                    [FromBody] SummaryOfMonthScheduleByMonthRequest request,
                    ISender sender,
                    CancellationToken cancellationToken) =>
                {
                    // Request fields are passed straight into the query with no checks in this
                    // endpoint.
                    var query = new GetSummaryOfMonthScheduleByMonthQuery(
                        request.taxAgentUtin,
                        request.selectedMonth
                    );

                    // Forwarding the request's cancellation token lets the handler stop when the
                    // client aborts.
                    ErrorOr<MessageClass> result = await sender.Send(query, cancellationToken);
                    // The error branch passes the whole result to Problem rather than its own
                    // error argument.
                    return result.MatchWithValue(data => Results.Ok(data),
                        error => Application.Abstractions.ExceptionHandlers.CustomResults.Problem<MessageClass>(result));
                })
                .WithName("SummaryOfMonthScheduleByMonth")
                .WithTags("AdminReturns")
                .Produces(StatusCodes.Status200OK)
                .ProducesProblem(StatusCodes.Status400BadRequest)
                .ProducesProblem(StatusCodes.Status500InternalServerError)
                .RequireAuthorization()
                .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .MapToApiVersion(1);
        }
    }
}
