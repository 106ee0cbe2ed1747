/*
 * Exposes a POST endpoint that copies the tax year and employer returns id from the JSON body into
 * a query. It sends the query through ISender and answers 200 with the returned data, or a problem
 * response built from the failed result.
 */
using Application.Models;

namespace Web.Api.Endpoints.AnnualReturn;

public sealed class AnnualReturnDetail : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/annual-return-detail", async
        ([FromBody] AnnualReturnDetailRequest request, ISender sender, CancellationToken cancellationToken) =>
        {

            var query = new GetAnnualReturnDetailQuery()
            {
                TaxYear = request.TaxYear,
                EmployerReturnsId = request.EmployerReturnsId
            };

            var result = await sender.Send(query, cancellationToken);

            // The failure lambda ignores its argument and hands the whole result to
            // CustomResults.Problem.
            return result.MatchWithValue(
           data => Results.Ok(data),
           _ => CustomResults.Problem(result));

        })

        .RequireAuthorization()
        .WithName("AnnualReturnDetail") 
        .Produces<Response<EmployerReturnsAnnualDetailsResponseDto>>(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithTags(Tags.AnnualReturns)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
