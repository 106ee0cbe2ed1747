/*
 * Maps a version 1 POST route for resetting a password. The JSON body becomes a
 * ResetPasswordCommand, which is sent through the MediatR sender. The handler's result is then
 * turned into either a 200 response or a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.ResetPassword;
using Application.Models;
using MediatR;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;
public sealed class ResetPassword : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The version set holds only version 1, so a request to api/v1/users/reset-password
        // reaches this delegate. No RequireAuthorization is chained onto this route.
        _ = app.MapPost("api/v{version:apiVersion}/users/reset-password",
                async (ResetPasswordRequest request,
                    ISender sender,
                    CancellationToken cancellationToken) =>
                {
                    // The request fields are passed positionally, so their order must match the
                    // command's constructor parameters.
                    var command = new ResetPasswordCommand(
                        request.VerificationToken,
                        request.NewPassword,
                        request.MustChangePassword,
                        request.AdminRequest);

                    var result = await sender.Send(command, cancellationToken);

                    // The first lambda wraps the carried value in 200 OK. The second ignores its
                    // argument and builds the error response from result.Problem().
                    return result.MatchWithValue(
                        data => Results.Ok(data),
                        _ => result.Problem());
                })
             .WithName("ResetPassword")
             .WithTags("Users")
             .Produces<MessageClass<string>>()
             .ProducesProblem(StatusCodes.Status400BadRequest)
             .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new(1)).Build())
            .MapToApiVersion(new(1));
    }
}
