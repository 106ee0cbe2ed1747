/*
 * Maps an authorized GET endpoint that puts the query-string id into a
 * GetDownloadAnnualMonthlyReturnsQuery, sends it through MediatR, and returns the handler's stream
 * as a downloadable file under version 1 of the API.
 */
using Application.Handlers.Queries.GetDownloadAnnualForTaxmart;
using Application.Models;
using Asp.Versioning.Conventions;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.DownloadAnnualReturnsSubmitted;

public class GetDownloadEmployerMonthlyReturnsSubmitted : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet(
            "api/v{version:apiVersion}/get-download-annual-monthly-returns-submitted",
            async ([FromQuery] int id, ISender sender, CancellationToken cancellationToken) =>
            {
                var result =
                    await sender.Send(new GetDownloadAnnualMonthlyReturnsQuery(id), cancellationToken);

                // ContentStream is passed straight to Results.Stream with range processing on and
                // no last-modified or entity tag; on any error the caller sees only status 400,
                // and the handler's error descriptions are dropped.
                return result.Match(
                    success => Results.Stream(success.ContentStream, success.ContentType,
                        success.FileName, null, null, true),
                    error => Results.Problem("", statusCode: StatusCodes.Status400BadRequest));
            })
            .RequireAuthorization()
            .WithName("GetDownloadEmployerMonthlyReturnsSubmitted")
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .Produces(StatusCodes.Status200OK)
            .WithTags(nameof(Returns))
            .MapToApiVersion(1);
    }
}
