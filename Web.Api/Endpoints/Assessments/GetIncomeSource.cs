/*
 * Maps a versioned GET endpoint that requires authorization and classifies an income source. The
 * tax year and classification id come from the query string and travel in a single query sent
 * through MediatR. The outcome becomes either a 200 response with the data or a problem response.
 */
using Application.Handlers.Queries.DirectAssessment;

using MediatR;

using Microsoft.AspNetCore.Diagnostics;

using SharedKernel;

using Web.Api.Extensions;

namespace Web.Api.Endpoints.Assessments
{
    public class GetIncomeSource : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // Both string parameters are non-nullable, so minimal API binding rejects a request
            // missing either one with 400 before the handler runs.
            app.MapGet("api/v{version:apiVersion}/get-income-source/classify", async (string taxYear, string incomeClassifyId,ISender sender, CancellationToken cancellationToken) =>
            {
                GetIncomeSourceClassificationQuery query = new()
                {
                    IncomeClassifyId = incomeClassifyId,
                    TaxYear = taxYear,
                };
                var result = await sender.Send(query, cancellationToken);
                return result.MatchWithValue(data => Results.Ok(data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .WithName("GetIncomeSource")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithTags("Assessment")
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
        }
    }
}
