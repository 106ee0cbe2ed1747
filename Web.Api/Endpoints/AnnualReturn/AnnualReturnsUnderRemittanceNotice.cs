/*
 * Exposes an admin-only POST route that builds an under-remittance notice query from the request
 * body and sends it through MediatR. The handler's outcome is turned into an HTTP response: the
 * success value is returned as 200 OK, and a failure becomes a problem response built by
 * CustomResults.Problem.
 */
using Application.Handlers.Queries.AnnualReturnNotice;
using Application.Handlers.Queries.GetAnnualReturn;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public sealed class AnnualReturnsUnderRemittanceNotice : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The body binds to the same query type the handler receives, but the route still builds a
        // fresh instance before sending it.
        app.MapPost("api/v{version:apiVersion}/annual-return-underRemittance-notice", async (
                [FromBody] GenerateAnnualReturnUnderRemittanceNoticeQuery request,
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                // Only these five properties reach the handler; any other value on the bound body
                // is not carried into the new query.
                var query = new GenerateAnnualReturnUnderRemittanceNoticeQuery
                {
                    SentString = request.SentString, ReferenceNumber = request.ReferenceNumber,
                    EmailAddress = request.EmailAddress, TaxYear = request.TaxYear,
                    ReportVersion = request.ReportVersion
                };

                var result = await sender.Send(query, cancellationToken);

                // The failure branch ignores its argument and passes the whole result to
                // CustomResults.Problem.
                return result.MatchWithValue(data => Results.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .RequireAuthorization(policy => policy.RequireRole("Admin"))
            .WithName(nameof(AnnualReturnsUnderRemittanceNotice))
            .WithTags("Admin")
            .Produces<byte[]>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
