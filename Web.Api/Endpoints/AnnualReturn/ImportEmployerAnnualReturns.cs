/*
 * Accepts a multipart upload of an employer annual return. The settings for the return arrive as
 * JSON in a request header. The handler reads the form files, deserializes the header, and sends
 * both in one MediatR command whose result becomes the response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.AnnualReturn.FormAReturn;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public sealed class ImportEmployerAnnualReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) =>
        app.MapPost("api/v{version:apiVersion}/import-annual-return", async (HttpRequest request, ISender sender, CancellationToken cancellationToken) =>
        {
            // The first uploaded file is taken as the return itself.
            var file = request.Form.Files.FirstOrDefault();
            // This holds the whole file collection, so the file picked as the return above is also
            // among the attached files.
            var attachedFiles = request.Form.Files;
            // A missing header gives an empty string here. Newtonsoft returns null for that, which
            // is caught by the check below.
            var returnParametersAsString = request.Headers["selectedReturnParameters"].ToString();

            var selectedReturnParameters = JsonConvert.DeserializeObject<SelectedReturnParametersDto>(returnParametersAsString);
            if (selectedReturnParameters is null)
            {
                // Without usable parameters the command is not sent, and the client gets a
                // validation problem with an empty error code.
                return CustomResults.Problem(SharedKernel.Errors.Common.Validation(string.Empty, "Invalid parameter, kindly try again later."));
            }


            // The file is null when the form has no files, and the command receives it as is.
            var command = new ImportEmployerAnnualReturnCommand
            {
                File = file,
                AttachedFiles = attachedFiles,
                TaxYear = selectedReturnParameters.TaxYear,
                SupportDocName = selectedReturnParameters.SupportDocName,
                processingStage = selectedReturnParameters.ProcessingStage,
                PayerUtin = selectedReturnParameters.PayerUtin,
            };
            // Checks on the file and the parameters beyond the null test above happen in the
            // command handler.
            var result = await sender.Send(command, cancellationToken);

            return result.MatchWithValue(
                data => Results.Ok(data),
                _ => result.Problem()
            );
        })
        .WithName("EmployerAnnualReturns")
        .WithTags("Returns")
        .RequireAuthorization()
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
}
