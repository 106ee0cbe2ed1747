/*
 * Returns the monthly return detail rows for one selected month and tax agent. A POST body is
 * copied into a GetMonthlyReturnDetailsListQuery and sent through ISender with the request's
 * cancellation token. The handler's Data is returned either as is or shaped by DevExtreme load
 * options, and handler failures become problem responses.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.DisplayMonthlyReturnDetailsList;
using DevExtreme.AspNet.Data;
using Application.Models;
using Application.Models.EmployerReturn;
using Web.Api.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Web.Api.Endpoints.DisplayMonthlyReturnDetailsList;
public class DisplayMonthlyReturnDetailsList : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-display-monthly-return-details-list", async ([FromBody] DisplayMonthlyReturnDetailsListRequest request, ISender sender, CancellationToken cancellationToken) =>
        {
            // Properties are copied by initializer, so whatever the request carries, including
            // null, reaches the handler as is.
            var query = new GetMonthlyReturnDetailsListQuery
            {

                selectedMonth = request.selectedMonth,
                taxAgentUtin = request.taxAgentUtin
            };

            var result = await sender.Send(query, cancellationToken);

            // Null LoadOptions means the client gets the full unshaped list; otherwise
            // DataSourceLoader applies the grid's filter, sort and paging settings.
            if (request.LoadOptions is not null)
            {
                return result.MatchWithValue(
          data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
          _ => CustomResults.Problem(result));
            }

            return result.MatchWithValue(
          data => Results.Ok(data.Data),
          _ => CustomResults.Problem(result));


        })
                 .WithName("DisplayMonthlyReturnDetailsList")
                 .WithTags("AdminReturns")
                 .RequireAuthorization()
                 .Produces<IQueryable<EmployerMonthlyReturnDetailsDto>>()
                 .ProducesProblem(StatusCodes.Status400BadRequest)
                 .ProducesProblem(StatusCodes.Status500InternalServerError).WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1);
    }
}
