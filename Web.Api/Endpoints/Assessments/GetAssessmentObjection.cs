 /*
  * Exposes a versioned GET endpoint that requires authorization. It takes a taxpayer reference
  * number from the query string, wraps it in a query object and dispatches it through MediatR. The
  * outcome becomes either a 200 response carrying the data or a problem response.
  */
 using Application.Handlers.Queries.Assessment;

using MediatR;

using Microsoft.AspNetCore.Diagnostics;

using SharedKernel;

using Web.Api.Extensions;

namespace Web.Api.Endpoints.Assessments;

public class GetAssessmentObjection : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/get-assessment-filed-objections", async (string taxPayerRefNo,ISender sender, CancellationToken cancellationToken) =>
        {
            GetAssessmentObjectionQuery query = new ()
            {
                TaxPayerRefNo = taxPayerRefNo,
            };
            var result = await sender.Send(query,cancellationToken); 
            // The failure delegate ignores its argument and builds the problem response from the
            // whole result.
            return result.MatchWithValue(data => Results.Ok(data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        })
        .WithName("AssessmentObjection")
        .RequireAuthorization()
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithTags("Assessment")
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
