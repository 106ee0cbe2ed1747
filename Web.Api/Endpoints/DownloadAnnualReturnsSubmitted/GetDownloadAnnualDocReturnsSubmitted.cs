/*
 * Maps an authorized, version 1.0 GET route that takes a document id from the query string. It
 * sends a query for that id through the injected sender and either streams the resulting file back
 * or answers with a 400 problem.
 */
using Application.Handlers.Queries.GetDownloadAnnualForTaxmart;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.DownloadAnnualReturnsSubmitted;
public class GetDownloadAnnualDocReturnsSubmitted: IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapGet("api/v{version:apiVersion}/get-download-annual-doc-returns-submitted", async ([FromQuery] int id,
             ISender sender, CancellationToken cancellationToken) =>
         {
             // The id from the query string goes straight into the query, and the cancellation
             // token lets an aborted request stop the send.
             var result = await sender.Send(new GetDownloadAnnualDocReturnsQuery(id), cancellationToken);

             // enableRangeProcessing lets clients ask for byte ranges, for example to resume a
             // download. Every error case maps to the same 400 with an empty detail.
             return result.Match(
                 success => Results.Stream(success.ContentStream!, success.ContentType, success.FileName, enableRangeProcessing: true),
                 error => Results.Problem("", null, StatusCodes.Status400BadRequest));

         })
         .RequireAuthorization()
         .WithName("GetDownloadAnnualDocReturnsSubmitted")
         .WithTags("Returns")
.Produces(StatusCodes.Status200OK)
.ProducesProblem(StatusCodes.Status400BadRequest)
.ProducesProblem(StatusCodes.Status500InternalServerError)
.WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1.0)).Build())
.MapToApiVersion(new ApiVersion(1.0));
    }
}
