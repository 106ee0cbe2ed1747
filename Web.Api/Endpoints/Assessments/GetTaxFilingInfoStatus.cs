/*
 * Registers a versioned GET endpoint that requires authorization and reports a payer's tax filing
 * status. The payer id and an optional assessment year are read from the query string and sent as
 * one query through MediatR. The outcome is mapped to either a 200 response with the data or a
 * problem response.
 */
using Application.Handlers.Queries.Assessment;

using MediatR;

using Microsoft.AspNetCore.Diagnostics;

using SharedKernel;

using Web.Api.Extensions;

namespace Web.Api.Endpoints.Assessments    
{
    public class GetTaxFilingInfoStatus : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // assessmentYear is nullable, so omitting it binds null and passes it to the query
            // unchanged, while payerUtin has no default and is required.
            app.MapGet("api/v{version:apiVersion}/get-tax-filing-info-status", async (string payerUtin, int? assessmentYear ,ISender sender, CancellationToken cancellationToken) =>
            {
                GetTaxFilingStatusQuery query = new()
                {
                    PayerUtin = payerUtin,
                    AssessmentYear = assessmentYear,
                };
                var result = await sender.Send(query, cancellationToken);
                return result.MatchWithValue(data => Results.Ok(data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .WithName("TaxFilingInfoStatus")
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
