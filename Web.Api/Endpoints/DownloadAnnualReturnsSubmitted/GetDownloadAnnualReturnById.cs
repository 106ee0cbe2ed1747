/*
 * Maps an authorized POST endpoint that reads an id from the JSON body, sends a
 * GetDownloadAnnualReturnsSubmittedTaxSmartQuery through MediatR, and returns the handler's bytes
 * as a file download. On failure, every error description is joined with commas into a problem
 * response with status 400.
 */
using System.Linq;
using Application.Handlers.Queries.GetDownloadAnnualReturnsSubmitted;
using Application.Models;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.DownloadAnnualReturnsSubmitted;

public class GetDownloadAnnualReturnById : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The {version:apiVersion} segment is resolved by API versioning, and only version 1 is
        // mapped, so a request such as api/v1/... matches.
        app.MapPost("api/v{version:apiVersion}/returns-annual-download-submitted-for-tax-smart",
                async ([FromBody] DownloadAnnualReturnsSubmittedRequestDto request,
                    ISender sender,
                    CancellationToken cancellationToken) =>
                {
                    var query = new GetDownloadAnnualReturnsSubmittedTaxSmartQuery(request.Id);

                    var result = await sender.Send(query, cancellationToken);

                    // The Content byte array is wrapped in a MemoryStream, and Results.File sends
                    // it with the given content type and FileName as the download name.
                    return result.Match(
                        success => Results.File(new MemoryStream(success.Content), success.ContentType,
                            success.FileName),
                        error => Results.Problem(string.Join(",", error.Select(x => x.Description).ToArray()),
                            statusCode: StatusCodes.Status400BadRequest));
                }).RequireAuthorization()
            .WithName("DownloadAnnualReturnSubmittedForTax")
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .Produces(StatusCodes.Status200OK)
            .WithTags(nameof(AdminReturns))
            .MapToApiVersion(1);
    }
}
