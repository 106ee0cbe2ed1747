/*
 * Serves a withholding returns spreadsheet template as a file download on a versioned, authorized
 * GET route. It sends a parameterless query through ISender and unpacks a successful value into a
 * stream and a path. The path supplies only the download file name. A failed result becomes a
 * problem response, and any exception thrown while sending or matching becomes a 500 problem.
 */
using System.IO;
using Asp.Versioning.Conventions;

namespace Web.Api.Endpoints.WithholdingReturns
{
    public sealed class DownloadWithholdingReturnsTemplate : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapGet("api/v{version:apiVersion}/withholding-returns-templates", async (
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                try
                {
                    var query = new DownloadWithholdingTemplateQuery();
                    var result = await sender.Send(query, cancellationToken);

                    return result.MatchWithValue(
                        data =>
                        {
                            // The success value is a tuple, and Path.GetFileName keeps only the
                            // last segment of fullPath, so a path ending in templates/wht.xlsx
                            // reaches the client as wht.xlsx.
                            var (memoryStream, fullPath) = data;

                            // Return downloadable file
                            return Results.File(
                                fileStream: memoryStream,
                                contentType: "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                                fileDownloadName: Path.GetFileName(fullPath)
                            );
                        },
                        _ => ExceptionHandlers.CustomResults.Problem(result)
                    );
                }
                catch (Exception ex)
                {
                    // The exception message is sent to the client inside the detail text.
                    return Results.Problem(
                        detail: $"Unexpected error: {ex.Message}",
                        statusCode: StatusCodes.Status500InternalServerError
                    );
                }
            })
            .RequireAuthorization()
            .WithName(nameof(DownloadWithholdingReturnsTemplate))
            .WithTags("Returns")
            .Produces(StatusCodes.Status200OK) // Indicates file download
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status404NotFound)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
        }
    }
}
