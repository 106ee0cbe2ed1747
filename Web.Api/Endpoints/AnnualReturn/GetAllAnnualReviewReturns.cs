/*
 * Returns the admin list of annual review returns for a tax year, sent as a POST body. The
 * handler's result can be shaped by DevExtreme load options (filtering, sorting, paging and
 * grouping) when the client supplies them. Without them, the raw data is returned.
 */
using Application.Handlers.Queries.AnnualReturnDetail;
using Application.Handlers.Queries.GetAnnualReturn;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public class GetAllAnnualReviewReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-all-annual-review-returns-list", async (
                [FromBody] Application.Models.GetAnnualReturnRequestDto request,
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                // Only the tax year from the body goes into the query; LoadOptions are used later,
                // on the handler's output.
                var query = new GetAllAnnualReviewReturnsListQuery(request.taxYear);

                var result = await sender.Send(query, cancellationToken);

                // Both branches return data.Data, not the wrapper around it. With LoadOptions,
                // DataSourceLoader.Load applies the client's grid options to that collection
                // before it is serialized.
                if (request.LoadOptions is not null)
                    return result.MatchWithValue(data => Results.Ok(DevExtreme.AspNet.Data.DataSourceLoader.Load(data.Data, request.LoadOptions)),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
                else
                {
                    return result.MatchWithValue(data => Results.Ok(data.Data),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
                }
                
            })
            .RequireAuthorization(policy => policy.RequireRole("Admin"))
            .WithName(nameof(GetAllAnnualReviewReturns))
            .WithTags("AdminReturns")
            .Produces<Application.Helper.Response<IQueryable<Application.Models.AnnualReturnsSubmittedReview>>>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
