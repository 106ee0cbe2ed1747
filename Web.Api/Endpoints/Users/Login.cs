/*
 * Accepts email and password as a JSON body on a versioned POST route, wraps them in a
 * LoginUserCommand and lets MediatR send it to its handler; the ErrorOr<MessageClass> that comes
 * back decides between 200 with the message and a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.Login;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;

internal sealed class Login : IEndpoint
{
    public sealed record Request(
        string Email,
        string Password);

    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // Unlike the permissions and register routes, this one has no RequireAuthorization call,
        // so callers reach it without being authenticated.
        app.MapPost("api/v{version:apiVersion}/users/login", async (
            Request request,
            ISender sender,
            CancellationToken cancellationToken) =>
        {
            // The third argument is always false for calls made from this endpoint.
            var command = new LoginUserCommand(
                request.Email,
                request.Password,false);

            ErrorOr<MessageClass> result = await sender.Send(command, cancellationToken)
                .ConfigureAwait(false);

            return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
        })
        .WithTags("Users")
        .WithName("Login")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
