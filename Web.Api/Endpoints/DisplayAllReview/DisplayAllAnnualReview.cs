/*
 * Serves annual return reviews for one tax year and tax agent through a POST endpoint. The request
 * fields become a GetDisplayAllReviewQuery, sent through ISender with the request's cancellation
 * token. On success, the handler's Data collection is returned as is, or run through DevExtreme's
 * DataSourceLoader when the client supplied load options. On failure, a problem response is built
 * from the result.
 */
using Application.Handlers.Queries.DisplayAllReview;
using Application.Models;
using DevExtreme.AspNet.Data;
using Web.Api.Extensions;
using Microsoft.AspNetCore.Mvc;
using Application.Abstractions.ExceptionHandlers;

namespace Web.Api.Endpoints.DisplayAllReview;

public sealed class DisplayAllAnnualReview : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-all-annual-review", async ([FromBody] DisplayAllAnnualReviewRequest request, ISender sender, CancellationToken cancellationToken) =>
        {
            var query = new GetDisplayAllReviewQuery(request.taxYear, request.taxAgentUtin);

            var result = await sender.Send(query, cancellationToken);



          
            // With load options, filtering, sorting and paging are applied here over data.Data, so
            // the body is the loader's result object rather than the bare collection.
            if (request.LoadOptions is not null)
            {
                return result.MatchWithValue(
          data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
          _ => CustomResults.Problem(result));
            }

            return result.MatchWithValue(
          data => Results.Ok(data.Data),
          _ => CustomResults.Problem(result));

        })
                 .WithName("AnnualReturnsReview")
                 .WithTags("AnnualReturns")
                 .RequireAuthorization()
                 .Produces<IQueryable<EmployerFormAReturnsDto>>()
                 .ProducesProblem(StatusCodes.Status400BadRequest)
                 .ProducesProblem(StatusCodes.Status500InternalServerError)
                 .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1);
    }
}
