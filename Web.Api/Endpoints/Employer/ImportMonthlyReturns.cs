/*
 * Exposes a versioned POST endpoint that requires authorization. It accepts a multipart upload
 * plus a JSON header describing the monthly return, builds an ImportMonthlyReturnsCommand and
 * dispatches it through MediatR. The header is parsed before anything is sent, so a bad header
 * stops the request early. A success value becomes 200 OK, and any error becomes a problem
 * response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.ImportMonthlyReturns;
using Application.Helper;
using Application.Models;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using SharedKernel;
using Web.Api.Extensions;
using Web.Api.OpenApi;

namespace Web.Api.Endpoints.Employer;

public sealed class ImportMonthlyReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        var apiVersionSet = app.NewApiVersionSet()
            .HasApiVersion(new Asp.Versioning.ApiVersion(1))
            .Build();

        app
            .MapPost("api/v{version:apiVersion}/import-monthly-return", async (HttpRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // With no uploaded files, FirstOrDefault yields null, and that null is passed on
                // to the command as File.
                var file = request.Form.Files.FirstOrDefault();
                // The whole collection, including the first file already taken above, goes to
                // AttachedFiles, so the first file reaches the handler twice.
                var attachedFiles = request.Form.Files;

                var returnParametersAsString = request.Headers["selectedReturnParameters"].ToString();
                // A JSON null literal deserializes to null and is caught below, while malformed
                // JSON makes Newtonsoft throw instead.
                var selectedReturnParameters = JsonConvert.DeserializeObject<SelectedReturnParametersDto>(returnParametersAsString);

                // Returning here means no command is sent when the header yields nothing.
                if (selectedReturnParameters is null)
                    return CustomResults.Problem(SharedKernel.Errors.Common.Validation(string.Empty, "Invalid parameter, kindly try again later."));

                var command = new ImportMonthlyReturnsCommand
                {
                    File = file,
                    AttachedFiles = attachedFiles,
                    TaxYear =  selectedReturnParameters.TaxYear,
                    processingStage = selectedReturnParameters.ProcessingStage,
                    PayerUtin = selectedReturnParameters.PayerUtin,
                    MonthId = selectedReturnParameters.MonthId
                };

                var result = await sender.Send(command, cancellationToken);

                // A successful result's value is returned as 200 OK, and errors are turned into a
                // problem response by the Problem extension.
                return result.MatchWithValue(
                       data => Results.Ok(data),
                       _ => result.Problem());
            }).Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
             .WithName("ImportMonthlyReturn")
            .WithTags(nameof(Returns))
                .RequireAuthorization()
             .WithApiVersionSet(apiVersionSet)
            .MapToApiVersion(1);
    }
}
