/*
 * Maps a version 1 POST route that reads a JSON body with a tax year, a financial-year flag, a tax
 * agent id, a month and two filter values. It sends them as a GetWithholdingReturnListQuery
 * through MediatR. If the body carries DevExtreme load options, the returned list goes through
 * DataSourceLoader; otherwise the handler's Data is returned unchanged.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetWithholdingReturnList;
using Application.Models;
using Asp.Versioning.Conventions;
using DevExtreme.AspNet.Data;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetWithholdingReturnList;
public class GetWithholdingReturnList : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-WithHolding-return-list", async ([FromBody] GetWithHoldingRequestList request, ISender sender, CancellationToken cancellationToken) =>
        {
            // A null isFinancial becomes false, so an omitted flag is read as a non-financial
            // year; the other fields are copied as given.
            GetWithholdingReturnListQuery query = new()
            {
                taxYear = request.taxYear,
                isFinancial = request.isFinancial ?? false,
                taxAgentId = request.taxAgentId,
                monthId = request.monthId,
                FilterByFileUploaded = request.FilterByFileUploaded,
                FilterByTaxRelief = request.FilterByTaxRelief
            };
            var result = await sender.Send(query, cancellationToken);
            // LoadOptions is not passed to the handler; it only decides how a successful list is
            // shaped before it is returned.
            if (request.LoadOptions != null)
            {
                // DataSourceLoader.Load applies the client's grid options, such as paging, sorting
                // or filtering, to data.Data.
                return result.MatchWithValue(
            data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
            _ => CustomResults.Problem(result)
            );
            }
            else
            {
                // Without load options the full Data list is returned; failures in either branch
                // go to CustomResults.Problem.
                return result.MatchWithValue(
                      data => Results.Ok(data.Data),
                      _ => CustomResults.Problem(result)
                  );
            }
        })
        .RequireAuthorization()
        .WithName("WithHoldingListReturns")
        .WithTags("Returns")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
