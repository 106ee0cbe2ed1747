/*
 * Maps a version 1 POST route that reads a JSON body with a tax year, a financial-year flag and a
 * tax agent UTIN. It sends them as a GetWithHoldingReturnQuery through MediatR. If the body also
 * carries DevExtreme load options, the returned data goes through DataSourceLoader before it is
 * sent back; otherwise the handler's Data is returned as is.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetWithHoldingReturnSummary;
using Application.Models;
using Asp.Versioning.Conventions;
using DevExtreme.AspNet.Data;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetWithHoldingReturnSummary;
public class GetWithHoldingReturnSummary : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-with-holding-return-summary", async ([FromBody] GetWithHoldingReturnRequestSummary request, ISender sender, CancellationToken cancellationToken) =>
        {
            // Only these three fields reach the handler; LoadOptions is applied after the handler
            // returns, to the data it produced.
            GetWithHoldingReturnQuery query = new()
            {
                taxYear = request.taxYear,
                isFinancial = request.isFinancial,
                taxAgentUtin = request.taxAgentUtin
            };
            var result = await sender.Send(query, cancellationToken);
            // Both branches send failures to CustomResults.Problem and differ only in how a
            // successful value is shaped.
            if (request.LoadOptions != null)
            {
                // DataSourceLoader.Load applies the client's grid options, such as paging, sorting
                // or filtering, to data.Data and returns the loader's result.
                return result.MatchWithValue(
            data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
            _ => CustomResults.Problem(result)
            );
            }
            else
            {
                // Without load options the client gets the Data collection unshaped.
                return result.MatchWithValue(
                      data => Results.Ok(data.Data),
                      _ => CustomResults.Problem(result)
                  );
            }
        })
        .RequireAuthorization()
        .WithName("WithholdingReturnSummary")
        .WithTags("Returns")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
