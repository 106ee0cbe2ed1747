/*
 * Exposes a POST endpoint that builds a query from the body's tax agent UTIN, tax year and
 * PAYE-only flag, then sends it through ISender. On success it shapes the returned Data collection
 * with the request's DevExtreme load options before answering 200.
 */
namespace Web.Api.Endpoints.Assessment;

public class GetAssessment : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/assessments/get-assessments", async
            ([FromBody] AssessmentRequestDto request, ISender sender, CancellationToken cancellationToken) =>
            {

                var query = new GetAllAssessmentQuery()
                {
                    TaxAgentUtin = request.TaxAgentUtin,
                    TaxYear = request.TaxYear,
                    IsFilterPayeOnly = request.IsFilterPayeOnly,
                };

                var result = await sender.Send(query, cancellationToken);

                // Only data.Data is passed on, with LoadOptions applied, so the client gets the
                // loader's output rather than the whole success value; failures hand the full
                // result to CustomResults.Problem.
                return result.MatchWithValue(
               data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
               _ => CustomResults.Problem(result));

            })
 
        .RequireAuthorization()
        .WithName("GetAssessments") 
        .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithTags(Tags.Assessment)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
