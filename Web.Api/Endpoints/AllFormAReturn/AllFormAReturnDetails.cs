/*
 * Exposes a version 1 POST route that requires authorization, builds a query from the request's
 * tax year and month, sends it through MediatR, and returns the employer return rows it yields.
 * Errors become problem responses. When the client supplies DevExtreme load options, those options
 * shape the result.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.AllFormAReturn;
using Application.Handlers.Queries.AnnualReturnsSubmittedLate;
using Application.Helper;
using Application.Models;
using DevExtreme.AspNet.Data;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Scalar.AspNetCore;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AllFormAReturn
{
    public class AllFormAReturnDetails : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapPost("api/v{version:apiVersion}/get-formA-return-details", async ([FromBody] GetAllFormAReturnDetailsRequest request,
            ISender sender, CancellationToken cancellationToken) =>
            {
                // Only taxYear and selectedMonth reach the handler; LoadOptions stays at the
                // endpoint and is applied after the query returns.
                var query = new GeAllFormAReturnDetailsQuery(request.taxYear, request.selectedMonth);
                ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>> result = await sender.Send(query, cancellationToken);
                if (request.LoadOptions is not null)
                {

                    // DataSourceLoader applies the client's filtering, sorting, grouping and
                    // paging to the returned IQueryable; on error the problem response is built
                    // from the whole result.
                    return result.MatchWithValue(data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)), _ => CustomResults.Problem(result));
                }
                // Without load options, all rows in Data are returned unpaged.
                return result.MatchWithValue(data => Results.Ok(data.Data), _ => CustomResults.Problem(result));
            })
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new Asp.Versioning.ApiVersion(1)).Build())
            .MapToApiVersion(1)
            .WithTags("Returns")
            .WithName("FormAReturnDetails")
            .Produces(StatusCodes.Status200OK)
           .ProducesProblem(StatusCodes.Status400BadRequest)
           .ProducesProblem(StatusCodes.Status500InternalServerError)
           .RequireAuthorization();
            
        }
    }
}
