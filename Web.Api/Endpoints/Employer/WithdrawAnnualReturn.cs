/*
 * Maps an authorized, version 1.0 POST route that withdraws a submitted annual return. The body's
 * tax agent UTIN and tax year are copied into a withdraw command and sent through the injected
 * sender. On success the handler's message is returned as JSON.
 */
using Application.Handlers.Commands.AnnualReturn.WithdrawSubmittedAnnualReturn;
using Application.Models;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.Employer;

public sealed class WithdrawAnnualReturn : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/employers/withdraw-annual-return", async ([FromBody] WithdrawAnnualReturnDto request, ISender sender, CancellationToken cancellationToken) =>
        {
            // Only these two fields from the body are forwarded, because the command is built here
            // rather than bound directly from the request.
            var command = new WithdrawSubmittedAnnualReturnByYearCommand
            {
                TaxAgentUtin = request.TaxAgentUtin,
                TaxYear = request.TaxYear,
            };
            var result = await sender.Send(command, cancellationToken);

            // On success the body is an object whose single property, response, holds the message.
            // On error the lambda ignores its argument and passes the whole result to
            // CustomResults.Problem.
            return result.MatchWithValue(
                onValue: message => Results.Ok(new {response = message}) ,
                onError: _ => CustomResults.Problem(result)
                );

        }).RequireAuthorization()
        .WithName("WithdrawAnnualReturn")
        .WithTags("Employer")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1.0)).Build())
        .MapToApiVersion(new ApiVersion(1.0));
    }

}
