/*
 * Maps an authorized, version-1 POST endpoint that turns a tax year and a tax agent identifier
 * into a monthly return summary query and dispatches it through MediatR. It returns the employer
 * rows, either passed through DevExtreme load options or as the whole queryable, and sends
 * failures to a problem response.
 */
using Application.Handlers.Queries.GetMonthlyReturnSummary;
using Application.Helper;
using Application.Models.EmployerReturn;
using Asp.Versioning;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Builder;
using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetAllMonthlyReturns
{
    public class GetMonthlyReturnSummary: IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            // Produces and ProducesProblem only describe the 200, 400 and 500 responses for API
            // documentation; they do not limit what the lambda can return.
            app.MapPost("api/v{version:apiVersion}/get-monthly-return-summary", async ([FromBody] GetMonthlyReturnSummaryRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // TaxYear and TaxAgentUtin are copied into the query as given, with no check here,
                // so any filtering on them happens in the handler.
                var query = new GetMonthlyReturnSummaryQuery
                {
                   TaxYear= request.TaxYear,
                   TaxAgentUtin = request.TaxAgentUtin
                };

                ErrorOr<Response<IQueryable<EmployerMonthlyReturnsDto>>> result = await sender.Send(query, cancellationToken);

                // A non-null LoadOptions makes DataSourceLoader apply the client's filter, sort,
                // skip/take and grouping to data.Data. The response is the loader's result rather
                // than the bare rows.
                if (request.LoadOptions != null)
                {
                    
                    return result.MatchWithValue(
                            data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)), 
                            _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result)
                        );
                }

                // With no load options, the full IQueryable is returned unchanged.
                return result.MatchWithValue(
                                  data => Results.Ok(data.Data),
                                  _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result)
                              );

            })


            .RequireAuthorization()
            .WithName("GetMonthlyReturnSummary")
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
