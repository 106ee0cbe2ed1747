/*
 * Serves a configured spreadsheet template from disk over a versioned GET route. The file name
 * comes from AppSettings, and the path is resolved under the host's content root. The file is read
 * fully into memory and returned as an xlsx download. Problem responses report a missing setting
 * (400), a missing file (404) or any thrown exception (500).
 */
using Application.Helper;
using Application.Handlers.Queries.AnnualReturnNotice;
using Application.Handlers.Queries.GetAnnualReturn;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public sealed class DownloadAnnualReturnsTemplate : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The services are resolved from DI by FromServices, and no request data is read, so every
        // call returns the same configured file.
        app.MapGet("api/v{version:apiVersion}/annual-returns-templates",
                async ([FromServices]IHostEnvironment env,
                    [FromServices]IOptions<AppSettings> options) =>
                {
                    try
                    {
                        var templateFileName = options.Value.AnnualReturnsTemplateName;
                        // The setting is checked before any path is built, so a null or empty name
                        // gives 400 rather than a path pointing at the folder itself.
                        if (string.IsNullOrEmpty(templateFileName))
                            return Results.Problem("Template filename not configured.", statusCode: StatusCodes.Status400BadRequest);

                        // For a setting of "Returns.xlsx", this gives
                        // ContentRootPath/TemplateFolders/Returns.xlsx.
                        var path = Path.Combine(env.ContentRootPath, "TemplateFolders", templateFileName);
                        if (!File.Exists(path))
                            return Results.Problem("Template file not found.", statusCode: StatusCodes.Status404NotFound);

                        // Copying into memory lets the file handle close when the await using
                        // block ends, before the response is written.
                        var memory = new MemoryStream();
                        await using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                            await stream.CopyToAsync(memory);
                        // After CopyToAsync the position sits at the end of the copied data, so
                        // without this rewind the response body would be empty.
                        memory.Position = 0;

                        // Path.GetFileName gives the download name, which matches the configured
                        // name. Range processing is off, so partial-content requests are not
                        // served.
                        return Results.File(memory,
                            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                            Path.GetFileName(path), enableRangeProcessing: false);
                    }
                    catch (Exception ex)
                    {
                        // Every exception, including IO errors while reading, becomes a 500 whose
                        // detail carries the exception message.
                        return Results.Problem("Unexpected error: " + ex.Message, statusCode: StatusCodes.Status500InternalServerError);
                    }
                })
            .WithName("DownloadAnnualReturnsTemplate")
            .WithTags("Returns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status404NotFound)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
