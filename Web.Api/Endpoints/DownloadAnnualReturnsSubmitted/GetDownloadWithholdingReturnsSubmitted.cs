/*
 * Exposes an authorized, version-1 GET endpoint that asks MediatR for a submitted withholding
 * return by id and streams it back as a file download.
 */
using Application.Handlers.Queries.GetDownloadAnnualForVelvitro;
using Application.Models;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.DownloadAnnualReturnsSubmitted;
public class GetDownloadWithholdingReturnsSubmitted : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) => app.MapGet("api/v{version:apiVersion}/get-download-withholding-returns-submitted", async (
            [FromQuery] string id,
            ISender sender, CancellationToken cancellationToken) =>
        {
            // The id comes from the query string and is passed to the handler exactly as received.
            var result = await sender.Send(new GetDownloadWithholdingReturnsQuery(id), cancellationToken);
            // On success the handler's stream, content type and file name become the response; on
            // any error a 400 problem is returned that does not carry the error details, whatever
            // kind of error occurred.
            return result.Match(success => Results.Stream(success.ContentStream, success.ContentType, success.FileName),
                error => Results.Problem("", statusCode: StatusCodes.Status400BadRequest));
        })
            .RequireAuthorization()
            .WithName("GetDownloadWithholdingReturnsSubmitted")
            .WithTags(Tags.Returns) // Swagger
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()) // Versioning for endpoints
            .MapToApiVersion(1);
}
