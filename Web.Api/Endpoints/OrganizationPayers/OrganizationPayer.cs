/*
 * Exposes two authorized version-1 POST routes that approve or disapprove a tax agent
 * registration. Each route sends a MediatR command and turns the outcome into an HTTP response.
 * The approve route builds its command from a request body, while the disapprove route binds the
 * command directly from the body. Both routes share one API version set built at the start of
 * MapEndpoint. On success they return 200 with the data; on failure they return a problem response
 * built by CustomResults.Problem.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.TaxAgent.ApproveTaxAgent;
using Application.Handlers.Commands.TaxAgent.DisapproveTaxAgent;
using Application.Handlers.Commands.Users.Login;
using Application.Models;

using Asp.Versioning.Conventions;

using MediatR;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;

using Microsoft.OpenApi;

using Swashbuckle.AspNetCore.SwaggerGen;

using Web.Api.Extensions;

namespace Web.Api.Endpoints.OrganizationPayers
{
    internal sealed class OrganizationPayer : IEndpoint
    {
        public sealed record Request(string Email, string Password);

        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // Declares only version 1, so the {version:apiVersion} segment in each route matches
            // v1, as in api/v1/approve-tax-agent-registration.
            var apiVersionSet = app.NewApiVersionSet()
                .HasApiVersion(1)
                .Build();

            app.MapPost("api/v{version:apiVersion}/approve-tax-agent-registration", async ([FromBody] ApproveTaxAgentRequest request,
                ISender sender, CancellationToken cancellationToken) =>
            {
                // Only AdhocRegID is carried from the request into the command; nothing else in
                // the body reaches the handler.
                var command = new ApproveTaxAgentCommand
                {
                    AdhocRegID = request.AdhocRegID
                };
                // In minimal APIs the bound CancellationToken is the request-aborted token, so a
                // client disconnect can cancel the handler.
                var result = await sender.Send(command, cancellationToken);
                // On success the data is returned as a 200 response. On failure the errors
                // parameter goes unused and the whole result is passed to the problem helper.
                return result.MatchWithValue(
                data =>
                    Results.Ok(data),
                    errors =>
                     CustomResults.Problem<Application.Helper.Response<string>>(result));
            })
            .RequireAuthorization()
            .WithName("ApproveTaxAgentRegistration")
            .WithTags("OrganizationPayers")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(apiVersionSet)
            .MapToApiVersion(1);

            // The JSON body deserializes straight into DisapproveTaxAgentCommand, so the command's
            // properties form the request contract, with no mapping step in between.
            app.MapPost("api/v{version:apiVersion}/disapprove-tax-agent-registration", async ([FromBody] DisapproveTaxAgentCommand command,
                ISender sender, CancellationToken cancellationToken) =>
            {
                var result = await sender.Send(command, cancellationToken);
                return result.MatchWithValue(
                data =>
                    Results.Ok(data),
                    errors =>
                     CustomResults.Problem<Application.Helper.Response<string>>(result));
            })
            .RequireAuthorization()
            .WithName("DisApproveTaxAgentRegistration")
            .WithTags("OrganizationPayers")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(apiVersionSet)
            .MapToApiVersion(1);
        }
    }
}
