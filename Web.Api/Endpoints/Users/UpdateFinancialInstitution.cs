/*
 * Maps an authorized, version 1 POST route that binds the JSON body directly to an
 * UpdateIsFinancialInstitutionCommand and sends it through MediatR. The outcome is returned as 200
 * OK or as a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.UpdateIsFinancialInstitution;
using MediatR;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;
public sealed class UpdateFinancialInstitution : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // RequireAuthorization below applies the default authorization policy before this delegate
        // runs. The apiVersion constraint together with MapToApiVersion(1) means only a path such
        // as api/v1/users/update-financial-institution matches.
        _ = app.MapPost("api/v{version:apiVersion}/users/update-financial-institution",
                async (UpdateIsFinancialInstitutionCommand command,
                    ISender sender,
                    CancellationToken cancellationToken) =>
                {
                    var result = await sender.Send(command, cancellationToken);
                    // The success lambda returns the handler's value with 200 OK. The failure
                    // lambda discards its argument and uses result.Problem() for the response.
                    return result.MatchWithValue(
                        data => Results.Ok(data),
                        _ => result.Problem());
                })
             .WithName("UpdateFinancialInstitution")
             .WithTags("Users")
             .Produces<MessageClass>()
             .ProducesProblem(StatusCodes.Status400BadRequest)
             .ProducesProblem(StatusCodes.Status500InternalServerError)
             .RequireAuthorization()
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new(1)).Build())
            .MapToApiVersion(new(1));
    }
}
