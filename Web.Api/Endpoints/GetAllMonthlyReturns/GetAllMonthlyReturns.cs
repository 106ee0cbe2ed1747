/*
 * Maps a version-1 POST endpoint that requires authorization and lists monthly employer returns
 * for a tax year. The body's tax year goes into a MediatR query, and the handler returns an
 * ErrorOr-wrapped queryable. That queryable is sent back either as is or shaped by the request's
 * DevExtreme load options, and an error result becomes a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetDisplayAllMonthlyReturns;
using Application.Helper;
using Application.Models;
using Application.Models.EmployerReturn;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Mvc;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetAllMonthlyReturns;
public class GetAllMonthlyReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        
        app.MapPost("api/v{version:apiVersion}/get-monthly-returns", async (
                [FromBody] EmployerMonthlyRequestDto request,
                ISender sender,
                CancellationToken cancellationToken
            ) =>
            {
                // Only the tax year is copied into the query, so the handler gets no load options;
                // they are applied here after it returns.
                GetAllMonthlyReturnsQuery query = new GetAllMonthlyReturnsQuery
                {
                    taxYear = request.taxYear
                   
                };

                ErrorOr<Response<IQueryable<EmployerMonthlyReturnsDto>>> result =
                    await sender.Send(query, cancellationToken);

                // With load options, DataSourceLoader.Load filters, sorts and pages the queryable
                // as the client asked. Without them, the whole queryable is the response body and
                // is enumerated when it is serialized.
                return request.LoadOptions != null
                    ? result.MatchWithValue(
                        data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
                        _ => CustomResults.Problem(result))
                    : result.MatchWithValue(data => Results.Ok(data.Data),
                        _ => CustomResults.Problem(result));
            })
            .WithTags("AdminReturns")
            .WithName("GetMonthlyReturns") 
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .Produces(StatusCodes.Status200OK)
                    .RequireAuthorization() // Ensures authorization at the root
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);

    }
}
