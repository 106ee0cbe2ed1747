/*
 * Serves a POST that turns DevExtreme load options into a page number and size for the paged user
 * query, sends the query through MediatR, and runs the returned page's Data through
 * DataSourceLoader with the same options. Failures map to a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.Users.GetAllUser;
using Application.Models;
using DevExtreme.AspNet.Data;
using Domain.Application.Entities.Users;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;

internal sealed class GetAllUsers : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/users/get-all-users", async (
                    [FromBody] UserLoadoptionDto request, ISender sender, CancellationToken cancellationToken) =>
                {
                    // Page number is one-based, derived from Skip and Take: Skip 40 with Take 20
                    // gives 40 / 20 + 1 = 3. Integer division drops a partial offset, so Skip 45
                    // also gives 3. Missing options or a Take of 0 give page 1 and size 0.
                    var query = new GetAllUserQuery
                    {
                        PageNumber = request.LoadOptions?.Take > 0 ? request.LoadOptions.Skip / request.LoadOptions.Take + 1 : 1,
                        PageSize = request.LoadOptions?.Take ?? 0
                    };

                    var result = await sender.Send(query, cancellationToken);

                    return result.MatchWithValue(data =>
                        {
                            var response = DataSourceLoader.Load(data.Data, request.LoadOptions);

                            return Results.Ok(response);
                        },
                        _ => CustomResults.Problem(result));
                })
            .WithName("GetAllUsers")
            .WithTags("Users")
            .RequireAuthorization()
            .Produces<IQueryable<User>>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
