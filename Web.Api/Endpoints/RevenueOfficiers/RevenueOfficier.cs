/*
 * Maps two POST routes under api/selfService that build a LoginUserCommand from an email and
 * password. Each route sends the command through MediatR and answers 200 with the data, or a
 * problem response typed to MessageClass. The first route binds a UserRequest and calls
 * RequireAuthorization. The second binds the nested Request record from the body and sets no
 * authorization requirement. Neither route carries API versioning.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.Users.Login;

using MediatR;

using Microsoft.AspNetCore.Builder;

using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;

using Microsoft.OpenApi;

using SharedKernel;

using Swashbuckle.AspNetCore.SwaggerGen;

using Web.Api.Extensions;


namespace Web.Api.Endpoints.RevenueOfficiers
{
    internal sealed class RevenueOfficier : IEndpoint
    {
        /// <summary>
        /// Body contract for the second route: a JSON object with Email and Password.
        /// </summary>
        public sealed record Request(string Email, string Password);

        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // UserRequest has no binding attribute, but minimal APIs infer body binding for a
            // complex type on POST.
            app.MapPost("api/selfService/revenueOfficiers-sample-one", async (UserRequest request, ISender sender, CancellationToken cancellationToken) =>
                {
                    // Only Email and Password come from the request; the third argument is always
                    // false here.
                    var command = new LoginUserCommand(request.Email, request.Password, false);
                    var result = await sender.Send(command, cancellationToken);
                    // The error branch ignores its errors argument and hands the whole result to
                    // CustomResults.Problem.
                    return result.MatchWithValue(
                    data =>
                        Results.Ok(data),
                        errors =>
                         CustomResults.Problem<MessageClass>(result));
                })
                .RequireAuthorization()
                .WithTags("RevenueOfficiers");  

            // Same flow as the first route, but the body is bound explicitly with FromBody.
            app.MapPost("api/selfService/revenueOfficiers-sample-two", async ([FromBody] Request request, ISender sender, CancellationToken cancellationToken) =>
            {
                var command = new LoginUserCommand(request.Email, request.Password, false);
                var result = await sender.Send(command, cancellationToken);
                return result.MatchWithValue(
                data =>
                    Results.Ok(data),
                    errors =>
                     CustomResults.Problem<MessageClass>(result));
            })
            .WithTags("RevenueOfficiers");
        }
    }
}
