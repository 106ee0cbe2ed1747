/*
 * Maps an authorized GET route that reads a user id from the query string, sends it as a
 * GetPermissionQuery through the MediatR sender, and returns either 200 with the resulting data or
 * a problem response built from the same result.
 */
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.Permission;
using Asp.Versioning.Conventions;
using ErrorOr;
using Web.Api.Extensions;
using Domain.Application.Dtos;
namespace Web.Api.Endpoints.Users;

public class GetPermissions : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // userId is not part of the route template, so minimal APIs bind it from the query string,
        // for example api/v1/users/get-user-permissions?userId=abc.
        app.MapGet("api/v{version:apiVersion}/users/get-user-permissions", async (
            string userId,
            ISender sender,
            CancellationToken cancellationToken) =>
        {
            var result = await sender.Send(
                new GetPermissionQuery()
                {
                    UserId = userId
                }, cancellationToken);

            return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
        })
        .WithName("GetUserPermissions")
        .RequireAuthorization()
        .WithTags("Users")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
