/*
 * Maps a versioned, authorized POST that takes the detail query straight from the JSON body and
 * sends it through MediatR. It returns the handler's value with 200, or a problem response built
 * from the failed result.
 */
using System.Threading;
using Application.Handlers.Queries.FormAReturnDetail;
using Application.Models;
using Application.Models.FormA;
using Asp.Versioning.Conventions;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AllFormAReturn;

public class GetFormAReturnDetail : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The body binds directly to the query type, so that type's properties form the request
        // contract, and nothing is copied or checked here.
        app.MapPost("api/v{version:apiVersion}/get-form-a-return-detail", async ([FromBody] GetFormAReturnDetailQuery query, ISender sender, CancellationToken cancellationToken) =>
        {
            var result = await sender.Send(query, cancellationToken);

            return result.MatchWithValue(
                data => Results.Ok(data), _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));

        })
            .WithName("GetFormAReturnDetail")
            .WithTags("AdminReturns").RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
