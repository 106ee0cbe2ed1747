/*
 * Answers a GET request for a taxpayer's tax clearance certificate status. It builds a query from
 * query-string values, sends it through MediatR and maps the result to 200 or a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetAnnualReturn;
using MediatR;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;
public class GetTCCInfoStatus : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) => app.MapGet("api/v{version:apiVersion}/get-tcc-info-status", async (
        string taxPayerRefNo, int? taxYear, ISender sender, CancellationToken cancellationToken) =>
        {
            // The tax year is nullable and is passed on as null when the caller leaves it out. How
            // a missing year is treated is up to the handler.
            var query = new GetTCCInfoStatusQuery
            {
                TaxPayerRefNo = taxPayerRefNo,
                TaxYear = taxYear
            };
            var result = await sender.Send(query, cancellationToken);

            return result.MatchWithValue(
                data => Results.Ok(data),
                _ => result.Problem()
            );
        })
            .RequireAuthorization()
            .WithName("TCCInfoStatus")
            .WithTags("Assessment")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .MapToApiVersion(1);
}
