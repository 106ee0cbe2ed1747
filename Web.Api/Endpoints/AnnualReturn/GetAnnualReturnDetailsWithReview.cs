/*
 * Maps an authorized POST endpoint, version 1 only, that takes a tax year from the request body,
 * sends a query for it through ISender and converts the outcome into an HTTP response. When the
 * body carries load options, the Data collection of the returned value goes through DevExtreme's
 * DataSourceLoader so the client can page, sort and filter it. Otherwise the whole value is
 * returned, and a failed result becomes a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Models;
using Asp.Versioning.Conventions;

namespace Web.Api.Endpoints.AnnualReturn;

public class GetAnnualReturnDetailsWithReview : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-annual-return-details-with-review",
                async (
                [FromBody] AnnualReturnDetailsRequestDto request,
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                // Only the tax year is copied into the query, so the handler always produces the
                // full set, and any paging or sorting is applied here afterwards.
                var query = new Application.Handlers.Queries.AnnualReturnDetailsWithReview.GetAnnualReturnDetailsWithReviewQuery()
                {
                    taxYear = request.taxYear
                };

                var result = await sender.Send(query, cancellationToken);

                // The two branches return different body shapes: with options the body is the
                // loader's output over data.Data, and without them it is the whole result value.
                if (request.LoadOptions is not null)
                {
                    return result.MatchWithValue(
                        data => Results.Ok(DevExtreme.AspNet.Data.DataSourceLoader.Load(data.Data, request.LoadOptions)), // Pass loadOptions for paging - sorting and searching
                        _ => CustomResults.Problem(result)
                    );
                }

                return result.MatchWithValue(
                    data => Results.Ok(data), // no paging
                    _ => CustomResults.Problem(result)
                );
            })
            .WithTags("Returns")
            .WithName("AnnualReturnDetailsWithReview")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .RequireAuthorization()
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
