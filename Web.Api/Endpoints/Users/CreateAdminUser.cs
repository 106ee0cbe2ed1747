/*
 * Maps an authenticated POST at api/v{version}/create-admin that copies the five request fields
 * into a CreateAdminUserCommand, dispatches it with MediatR, and returns 200 with the data or a
 * problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.CreateAdminUser;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users
{
    internal sealed class CreateAdminUser : IEndpoint
    {
        /// <summary>
        /// Bound from the JSON body; TypeId arrives as a string and is forwarded as is.
        /// </summary>
        public sealed record Request(string Email, string FirstName, string PhoneNumber, string UserName, string TypeId);

        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app
                .MapPost("api/v{version:apiVersion}/create-admin", async (Request request, ISender sender, CancellationToken cancellationToken) =>
                {
                    // The arguments are positional, so their order must match the command's
                    // constructor: Email, FirstName, PhoneNumber, UserName, TypeId.
                    var command = new CreateAdminUserCommand(request.Email, request.FirstName, request.PhoneNumber, request.UserName, request.TypeId);
                    var result = await sender.Send(command, cancellationToken);
                    // The failure lambda ignores its argument and builds the problem from the
                    // whole result, the same outcome ChangePassword reaches with its explicit
                    // IsError check.
                    return result.MatchWithValue(
                        data => Results.Ok(data),
                        _ => CustomResults.Problem(result));
                })
                .RequireAuthorization()
                .WithTags("Admins")
                .WithName("CreateAdmin")
                .Produces<MessageClass>()
                .ProducesProblem(StatusCodes.Status400BadRequest)
                .ProducesProblem(StatusCodes.Status500InternalServerError)
                .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .HasApiVersion(1)
                .MapToApiVersion(1);
        }
    }
}
