/*
 * Accepts a multipart upload of Form A returns along with return parameters sent as a JSON header.
 * The handler reads the uploaded files and takes the first as the main file. It deserializes the
 * header into tax year, processing stage and payer values, then forwards everything as one import
 * command through MediatR. The command's result becomes 200 with its value, or a problem response.
 */
using System.Threading;
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.AnnualReturn.FormAReturn;
using Application.Helper;
using Application.Models;
using Asp.Versioning.Conventions;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using SharedKernel;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AllFormAReturn;

public sealed class ImportFormAReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/import-formA-return", (async (
            HttpRequest request, ISender sender,
            CancellationToken cancellationToken) =>
        {
            // Reading Form needs a form content type; the first file is also still included in
            // AttachedFiles.
            var file = request.Form.Files.FirstOrDefault();
            var attachedFiles = request.Form.Files;
            
            // A missing header yields an empty string, which JsonConvert turns into null, so it
            // reaches the validation problem below. Text that is not valid JSON makes
            // DeserializeObject throw instead.
            var returnParametersAsString = request.Headers["selectedReturnParameters"].ToString();
            var selectedReturnParameters = JsonConvert.DeserializeObject<SelectedReturnParametersDto>(returnParametersAsString);

            if (selectedReturnParameters is null)
            {
                return CustomResults.Problem(Errors.Common.Validation(string.Empty, $"Invalid parameter, kindly try again later."));
            }

            // File is null when the request carries no files, and it is passed into the command
            // unchanged.
            var command = new ImportFormAReturnCommand() { File = file, AttachedFiles = attachedFiles,
                TaxYear = selectedReturnParameters.TaxYear,
                ProcessingStage = selectedReturnParameters.ProcessingStage,
                PayerUTin = selectedReturnParameters.PayerUtin
            };
            var result = await sender.Send(command, cancellationToken);

            return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
        }))
            .WithName("ImportFormAReturn")
            .WithTags("Returns")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
        }
}
