/*
 * Maps a versioned POST route that binds email, first name, last name and password from the JSON
 * body into a RegisterUserCommand, dispatches it through MediatR, and replies with 200 and the
 * string the handler returns or with a problem response built from the result.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.Register;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;

internal sealed class Register : IEndpoint
{
    public sealed record Request(
        string Email,
        string FirstName,
        string LastName,
        string Password);

    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The apiVersion route constraint together with MapToApiVersion(1) means only
        // api/v1/users/register reaches this handler; other version segments are not routed here.
        app.MapPost("api/v{version:apiVersion}/users/register", async (
            Request request,
            ISender sender,
            CancellationToken cancellationToken) =>
        {
            var command = new RegisterUserCommand(
                request.Email,
                request.FirstName,
                request.LastName,
                request.Password);

            ErrorOr<string> result = await sender.Send(command, cancellationToken);

            return result.MatchWithValue(id => Results.Ok(id), _ => CustomResults.Problem(result));
        })
        .RequireAuthorization()
        .WithName("RegisterUser")
        .WithTags("Users")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);

    }
}
