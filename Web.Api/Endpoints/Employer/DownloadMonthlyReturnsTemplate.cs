/*
 * Serves a configured spreadsheet template as a download on a versioned GET route. The filename
 * comes from AppSettings. The handler joins it under TemplateFolders in the content root, checks
 * that the file exists, reads the whole file into memory and returns it with the OpenXML
 * spreadsheet content type. A missing setting yields 400, a missing file 404, and any thrown
 * exception becomes a 500 problem that carries the exception message.
 */
using Application.Helper;
using Microsoft.Extensions.Options;
using MediatR;
using Scalar.AspNetCore;
using System.Net.Mime;

namespace Web.Api.Endpoints.Employer;

public sealed class DownloadMonthlyReturnsTemplate : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/monthly-returns-templates", async (
            [FromServices] IHostEnvironment env,
            [FromServices] IOptions<AppSettings> options) =>
        {

            try
            {
                var fileName = options.Value.MonthlyScheduleTemplateName;

                // Null and empty both count as unset, but a whitespace-only name passes here and
                // is caught only by the existence check below.
                if (string.IsNullOrEmpty(fileName))
                {
                    return Results.Problem("Template filename not configured.",statusCode: StatusCodes.Status400BadRequest);
                }
                // The path is resolved from the content root, not the process working directory.
                var root  = env.ContentRootPath;
                var filePath = Path.Combine(root, "TemplateFolders", fileName);

                if (!System.IO.File.Exists(filePath))
                {
                    return Results.Problem("Template file not found.",statusCode: StatusCodes.Status404NotFound);
                }


                var memoryStream = new MemoryStream();
                // The whole file is buffered and its handle released before the response is built,
                // so the FileStream never outlives this block.
                await using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    await stream.CopyToAsync(memoryStream);
                }
                // Rewinding is required after the copy, or the response would start at the end of
                // the stream and send no bytes.
                memoryStream.Position = 0;
                return Results.File(memoryStream,
                    contentType: "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                    fileDownloadName: Path.GetFileName(filePath));
            }
            catch (Exception ex)
            {
                return Results.Problem($"Unexpected error: {ex.Message}", statusCode: StatusCodes.Status500InternalServerError);
            }

        })
            .WithTags("Returns")
            .WithName("DownloadMonthlyReturnsTemplate")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status404NotFound)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);

    }

}
