/*
 * Exposes a versioned POST route that takes a PasswordRecoverRequest from the body, uses only its
 * Email to build a PasswordRecoveryCommand, and sends that through MediatR; a value yields 200
 * with the handler's data, and errors become a problem response.
 */
using MediatR;
using Application.Abstractions.ExceptionHandlers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Builder;
using Application.Handlers.Commands.Users.RecoverPassword;
using Asp.Versioning.Conventions;
using ErrorOr;
using Web.Api.Extensions;
using Application.Models;


namespace Web.Api.Endpoints.Users;

public sealed class PasswordRecover : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/users/password-recover", async (
            PasswordRecoverRequest request,
            ISender sender,
            CancellationToken cancellationToken) =>
        {

            var command = new PasswordRecoveryCommand(
                               request.Email);

            var result = await sender.Send(command, cancellationToken);

            // The error lambda ignores its argument and passes the whole result, so
            // CustomResults.Problem builds the response from the result itself rather than from an
            // extracted error list.
            return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
        })
        .WithName("PasswordRecover")
        .WithTags("Users")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
