/*
 * Maps a version 1.0 GET route, with no authorization requirement, that returns the employee
 * registration spreadsheet template. The file name comes from AppSettings, and the file is read
 * from a TemplateFolders directory under the content root. It is copied into memory and returned
 * as an xlsx download. A missing setting, a missing file and any exception each become a problem
 * response with its own status code.
 */
using Application.Helper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Web.Api.Endpoints.DownloadEmployeeTemplate;

public sealed class DownloadEmployeeRegTemplate : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/download-employee-registration-template-name",
            async ([FromServices] IHostEnvironment env, [FromServices] IOptions<AppSettings> options) =>
            {
                try
                {
                    string? fileName = options.Value.EmployeeRegistrationTemplateName;
                    // A null or empty setting is reported as a 400 before any path is built.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return Results.Problem("Template filename not configured.", statusCode: StatusCodes.Status400BadRequest);
                    }

                    // With a configured name such as "Template.xlsx", the path becomes
                    // ContentRootPath/TemplateFolders/Template.xlsx.
                    string filePath = Path.Combine(env.ContentRootPath, "TemplateFolders", fileName);
                    if (!File.Exists(filePath))
                    {
                        return Results.Problem("Template file not found.", statusCode: StatusCodes.Status404NotFound);
                    }

                    // The whole file is buffered into memory, so the file stream is closed before
                    // the response is written.
                    MemoryStream memory = new();
                    await using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        await stream.CopyToAsync(memory);
                    }

                    // After CopyToAsync the position sits at the end of the stream, so without
                    // this rewind the response body would be empty.
                    memory.Position = 0;

                    return Results.File(memory, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", Path.GetFileName(filePath));
                }
                catch (Exception ex)
                {
                    // Any failure lands here as a 500 that carries the exception message, for
                    // example the file being removed between the existence check and the open.
                    return Results.Problem("Unexpected error: " + ex.Message, statusCode: StatusCodes.Status500InternalServerError);
                }
            })

        .WithName("DownloadEmployeeRegTemplate")
        .WithTags("Returns")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status404NotFound)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1.0)).Build())
        .MapToApiVersion(new ApiVersion(1.0));
    }
}
