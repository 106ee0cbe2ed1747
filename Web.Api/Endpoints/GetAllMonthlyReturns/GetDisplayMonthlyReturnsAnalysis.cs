/*
 * Exposes an authorized POST endpoint that builds a query from a tax year and selected month,
 * sends it through MediatR, and returns the employer return rows. The rows come back either as the
 * whole queryable or shaped by the client's DevExtreme load options; a failed result is turned
 * into a problem response.
 */
using Application.Handlers.Queries.GetDisplayAllMonthlyReturns;
using Application.Helper;
using Application.Models;
using Asp.Versioning;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;
using DevExtreme.AspNet.Data;


namespace Web.Api.Endpoints.GetAllMonthlyReturns
{
    public class GetDisplayMonthlyReturnsAnalysis : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // The route matches only version 1, because the chained version set declares and maps
            // only ApiVersion 1.
            app.MapPost("api/v{version:apiVersion}/get-display-monthly-return-analysis-list", async ([FromBody] EmployerMonthlyRequestDto request, ISender sender, CancellationToken cancellationToken) =>
            {
                // Only taxYear and selectedMonth go into the query; LoadOptions stays on the
                // request and is applied after the handler returns.
                var query = new GetDisplayMonthlyReturnAnalysisListQuery
                {
                    taxYear = request.taxYear,
                    selectedMonth = request.selectedMonth
                };

                ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>> result = await sender.Send(query, cancellationToken);

                // When load options are present, DataSourceLoader applies the filtering, sorting,
                // paging and grouping they describe to the returned IQueryable before it is
                // serialized.
                if (request.LoadOptions != null)
                {

                    return result.MatchWithValue(
                             data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)),
                             _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result)
                         );
                }

                // Without load options, every row the query yields is serialized. On failure, the
                // whole ErrorOr result goes to CustomResults.Problem, the same as in the branch
                // above.
                return result.MatchWithValue(
                                  data => Results.Ok(data.Data),
                                  _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result)
                              );

            })


            .RequireAuthorization()
            .WithName("GetDisplayMonthlyReturnsAnalysis")
            .WithTags("AdminReturns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new ApiVersion(1))
            .Build())
            .MapToApiVersion(1);

        }
    }
}
