/*
 * Maps an authorized GET endpoint that takes an integer id from the query string, sends a
 * GetDownloadAnnualReturnsQuery through MediatR, and streams the returned file back to the caller
 * under the handler's file name and content type.
 */
using Application.Handlers.Queries.GetDownloadAnnualForTaxmart;
using Application.Models;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.DownloadAnnualReturnsSubmitted;

public class GetDownloadAnnualReturnsSubmitted : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet(
            "api/v{version:apiVersion}/get-download-annual-returns-submitted",
            async ([FromQuery] int id, ISender sender, CancellationToken cancellationToken) =>
            {
                var result =
                    await sender.Send(new GetDownloadAnnualReturnsQuery(id), cancellationToken);

                // The two nulls leave last-modified and entity tag unset, and true enables range
                // processing so clients can request byte ranges; any error gives a 400 problem
                // with an empty detail.
                return result.Match(
                    success => Results.Stream(success.ContentStream, success.ContentType,
                        success.FileName, null, null, true),
                    error => Results.Problem("", statusCode: StatusCodes.Status400BadRequest));
            }).RequireAuthorization()
            .WithName("DownloadAnnualReturnsSubmitted")
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .Produces(StatusCodes.Status200OK)
            .WithTags(nameof(Returns))
            .MapToApiVersion(1);
    }
}
