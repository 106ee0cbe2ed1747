/*
 * Maps a GET endpoint for API version 1 that returns an Excel template file as a download. The
 * file name comes from the FormAReturnsTemplateName setting and is looked up in a TemplateFolders
 * directory under the content root. A missing setting gives 400 and a missing file gives 404. Any
 * exception thrown while building the response gives 500 with the exception's message.
 */
using Application.Helper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace Web.Api.Endpoints.AllFormAReturn;

public sealed class DownloadFormAReturnsTemplate : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/form-a-returns-templates", async ([FromServices] IHostEnvironment env,
        [FromServices] IOptions<AppSettings> options) =>
        {
            // Any exception in this block, including I/O errors while opening or reading the file,
            // is caught below and reported as a 500 problem.
            try
            {
                var fileName = options.Value.FormAReturnsTemplateName;

                if (string.IsNullOrEmpty(fileName))
                {
                    // Return 400 Bad Request with a message that the file name is not configured
                    return Results.Problem("Template filename not configured.", statusCode: StatusCodes.Status400BadRequest);
                }

                // A setting of "FormA.xlsx", for example, resolves to the content root, then
                // TemplateFolders, then FormA.xlsx.
                var filePath = Path.Combine(env.ContentRootPath, "TemplateFolders", fileName);

                if (!File.Exists(filePath))
                {
                    // Return 404 Not Found with a message that the file was not found
                    return Results.Problem("Template file not found.", statusCode: StatusCodes.Status404NotFound);
                }

                // The whole file is copied into memory, and the FileStream is disposed when the
                // using block ends, before the result is returned.
                var memory = new MemoryStream();
                await using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    await stream.CopyToAsync(memory);
                // CopyToAsync leaves the position at the end of the stream. Without rewinding to
                // 0, the response body would be empty.
                memory.Position = 0;

                // The content type is always the .xlsx type, whatever extension the configured
                // file has. The download name is the configured file name without any folder part.
                return Results.File(
                    memory,
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", // Correct MIME for .xlsx
                    Path.GetFileName(filePath) // Send with real extension
                );
            }
            catch (Exception ex)
            {
                // Return 500 Internal Server Error with the exception message
                return Results.Problem($"Unexpected error: {ex.Message}", statusCode: StatusCodes.Status500InternalServerError);
            }
        })
       .WithName("DownloadFormAReturnsTemplate")
       .WithTags("Returns")
       .Produces(StatusCodes.Status200OK)
       .ProducesProblem(StatusCodes.Status400BadRequest)
       .ProducesProblem(StatusCodes.Status404NotFound)
       .ProducesProblem(StatusCodes.Status500InternalServerError)
       .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
       .MapToApiVersion(1);
    }
}
