/*
 * Maps a versioned POST that takes a GetPasswordRequest, sends a GetPasswordCommand built from its
 * PayerUtin, and returns 200 with the handler's value or a problem response on error.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.GetPassword;
using MediatR;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;
internal sealed class GenerateClientSecretKey : IEndpoint
{

    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app
            .MapPost("api/v{version:apiVersion}/users/generate-client-secret-key", async (GetPasswordRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // Only PayerUtin is read from the request, so it is the sole input the handler
                // receives.
                var command = new GetPasswordCommand(request.PayerUtin);
                var result = await sender.Send(command, cancellationToken);
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => CustomResults.Problem(result));
            })
            .WithTags("Users")
            .WithName("GenerateClientSecretKey")
            .Produces<MessageClass>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .HasApiVersion(1)
            .MapToApiVersion(1); ;
    }
}
