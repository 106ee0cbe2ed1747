/*
 * Exposes a versioned, authenticated POST route that turns a password-change request body into a
 * ChangePasswordCommand, sends it through MediatR, and returns either a 200 with the result's
 * value or a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.ChangePassword;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users
{
    public sealed class ChangePassword : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app
                .MapPost("api/v{version:apiVersion}/users/change-password", async (ChangePasswordRequest request, ISender sender, CancellationToken cancellationToken) =>
                {
                    var command = new ChangePasswordCommand(request.CurrentPassword, request.NewPassword);
                    var result = await sender.Send(command, cancellationToken);
                    // An error result goes straight to a problem response built from the whole
                    // result, so Value is read only when the command succeeded.
                    if (result.IsError)
                    {
                        return CustomResults.Problem(result);
                    }

                    return Results.Ok(result.Value);
                })
                .RequireAuthorization()
                .WithTags("Users")
                .WithName("ChangePassword")
                .Produces<MessageClass>()
                .ProducesProblem(StatusCodes.Status400BadRequest)
                .ProducesProblem(StatusCodes.Status500InternalServerError)
                .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .HasApiVersion(1)
                .MapToApiVersion(1);
        }
    }

}
