/*
 * Maps an authorized, version 1.0 POST route that takes an export command from the request body
 * and sends it through the injected sender. The produced bytes come back as a CSV download. A
 * success with no file is turned into a 404, and handler errors go to CustomResults.Problem.
 */
using Application.Handlers.Commands.ExportDataForm;
using Application.Models;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.Employer;

public sealed class ExportEmployerDataForm : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/export-data-form", async ([FromBody] ExportDataFormCommand request, ISender sender, CancellationToken cancellationToken) =>
        {
            var result = await sender.Send(request, cancellationToken);

            return result.Match(response =>
            {
                // A successful result can still carry no file. Null data, null bytes or a
                // zero-length array all become a 404 instead of an empty download.
                if (response.Data == null || response.Data.FileBytes == null || response.Data.FileBytes.Length == 0)
                {
                    return Results.Problem("No exported file found.", null, StatusCodes.Status404NotFound);
                }

                // The download name comes from the handler unchanged, and the content type is
                // fixed to application/csv whatever that name is.
                return Results.File(response.Data.FileBytes,
                                    contentType: "application/csv",
                                    fileDownloadName: response.Data.FileName);
            },
                errors => CustomResults.Problem(errors)
                );
        })

.WithName("ExportDataForm")
.WithTags("AdminReturns")
.RequireAuthorization()
.Produces(StatusCodes.Status200OK)
.ProducesProblem(StatusCodes.Status400BadRequest)
.ProducesProblem(StatusCodes.Status500InternalServerError)
.WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1.0)).Build())
            .MapToApiVersion(new ApiVersion(1.0));
    }
}
