/*
 * Registers two version-1 POST endpoints, behind authorization, that approve or disapprove a tax
 * payer registration. Each handler copies fields from the JSON body into a command and sends it
 * through MediatR's ISender. It then turns the outcome into 200 OK with the returned data or a
 * problem response built from the failed result. The two routes share only the builder and an
 * identical metadata chain.
 */
using Application.Handlers.Commands.Payers.ApproveIndividual;
using Application.Handlers.Commands.Payers.DisapproveIndividual;
using Application.Helper;
using Application.Models;
using Asp.Versioning.Conventions;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.IndividualPayers;

internal sealed class IndividualPayer : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The version segment is matched against the version set attached below, which maps only
        // version 1, so requests naming another version are not routed to this handler.
        _ = app.MapPost("api/v{version:apiVersion}/approve-tax-payer-registration"
            , async ([FromBody] ApproveTaxPayerRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // Only ContactEmail and ContactPhoneNo from the body reach the command.
                var command = new ApproveTaxPayerCommand
                {
                    ContactEmail = request.ContactEmail,
                    ContactPhoneNo = request.ContactPhoneNo
                };

                // The request's cancellation token is passed on so an aborted request can stop the
                // handler's work.
                var result = await sender.Send(command, cancellationToken);

                // On success the value becomes the 200 body; on failure the whole result, not the
                // lambda's argument, is given to CustomResults.Problem.
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })

            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1)
            .WithName("ApproveTaxPayerRegistration")
            .WithTags("IndividualPayers")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError); _ = app.MapPost("api/v{version:apiVersion}/disapprove-tax-payer-registration"
            , async ([FromBody] DisApproveTaxPayerRegistrationRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // Disapproval carries the email and a Reason instead of the phone number.
                var command = new DisapproveIndividualCommand
                {
                    ContactEmail = request.ContactEmail,
                    Reason = request.Reason
                };

                var result = await sender.Send(command, cancellationToken);

                // Maps success and failure exactly as the approval endpoint does.
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })

            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1)
            .WithName("DisapproveTaxPayerRegistration")
            .WithTags("IndividualPayers")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError);
    }
}
