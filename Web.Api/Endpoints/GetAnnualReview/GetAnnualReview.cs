/*
 * Maps a version-1 POST endpoint that requires authorization and lists employer Form A returns for
 * an annual review of one tax year. It works like the monthly returns list: the tax year goes into
 * a MediatR query and the handler returns an ErrorOr-wrapped queryable. That queryable is returned
 * raw or shaped by DevExtreme load options, and errors become problem responses.
 */
using System.Linq.Expressions;
using System.Threading;
using Application.Handlers.Queries.GetAnnualReview;
using Application.Models;
using Application.Abstractions.ExceptionHandlers;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Mvc;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Web.Api.Extensions;
using Application.Helper;


namespace Web.Api.Endpoints.GetAnnualReview;

public class GetAnnualReview : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-annual-review", async (
                [FromBody] GetAllFormAReturnsList request,
                ISender sender,
                CancellationToken cancellationToken
            ) =>
            {
                // The query takes only the tax year through its constructor, so the request's load
                // options never reach the handler.
                GetAnnualReviewQuery query = new GetAnnualReviewQuery(request.taxYear
                );



                ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>> result =
                    await sender.Send(query, cancellationToken);

                // If LoadOptions is null, the full queryable is returned without filtering or
                // paging. Otherwise DataSourceLoader.Load applies the client's filter, sort and
                // paging. On error, the whole result is handed to CustomResults.Problem, called
                // here through its full namespace.
                return request.LoadOptions != null
                    ? result.MatchWithValue(
                        data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result))
                    : result.MatchWithValue(data => Results.Ok(data.Data),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .WithTags("Returns")
            .WithName("AnnualReview")
            .RequireAuthorization()
             .ProducesProblem(StatusCodes.Status500InternalServerError)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .Produces(StatusCodes.Status200OK)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
