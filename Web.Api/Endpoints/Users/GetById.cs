/*
 * Serves a GET that looks up one user by id through MediatR and returns the handler's value as
 * 200, or a problem response built from the failed result.
 */
using Application.Handlers.Queries.Users.GetById;
using Application.Abstractions.ExceptionHandlers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MediatR;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;

internal sealed class GetById : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/users/get-user-by-userId",
                async (Guid userId, ISender sender, CancellationToken cancellationToken) =>
                {
                    var query = new GetUserByIdQuery(userId);
                    var result = await sender.Send(query, cancellationToken);

                    return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
                })
            .WithName("GetUserById")
            .WithTags("Users")
            .RequireAuthorization()
            .Produces<UserResponse>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet()
                .HasApiVersion(1)
                .Build())
            .MapToApiVersion(1);
    }
}
