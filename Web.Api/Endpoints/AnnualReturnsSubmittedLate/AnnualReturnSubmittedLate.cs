/*
 * Exposes a version 1 POST route that requires authorization and queries annual returns for a tax
 * year through MediatR. Only rows flagged IsLateFine are returned, optionally shaped by DevExtreme
 * load options keyed on TaxAgentUtin. Errors become problem responses.
 */
using Application.Handlers.Queries.AnnualReturnsSubmittedLate;
using Application.Helper;
using Application.Models;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Scalar.AspNetCore;
using Web.Api.Extensions;
using DevExtreme.AspNet.Data;
using Application.Abstractions.ExceptionHandlers;
namespace Web.Api.Endpoints.AnnualReturnsSubmittedLate
{
    public class AnnualReturnSubmittedLate : IEndpoint
    {
        public  void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapPost("api/v{version:apiVersion}/get-late-annual-return-submit", async (
            [FromBody] GetAnnualReturnsSubmittedLateRequestDto request,
            ISender sender, CancellationToken cancellationToken) =>
            {
                // The late-fine filter is not part of the query; this endpoint applies it after
                // the handler returns.
                var query = new GetAnnualReturnsSubmittedLateQuery(request.taxYear);
                ErrorOr<Response<IQueryable<AnnualReturnsSubmittedReviewDto>>> result = await sender.Send(query, cancellationToken);
                if(request.LoadOptions is not null)
                {
                    // This overwrites any primary key the client sent, so DevExtreme identifies
                    // rows by TaxAgentUtin.
                    request.LoadOptions.PrimaryKey = [nameof(AnnualReturnsSubmittedReviewDto.TaxAgentUtin)];
                    // Filtering happens before the load options, so totals and paging count only
                    // late-fine rows: 10 returned rows with 3 late give a total of 3.
                    return result.MatchWithValue(data => Results.Ok(DataSourceLoader.Load(data.Data.Where(x=>x.IsLateFine), request.LoadOptions)), _ => CustomResults.Problem(result));
                }
                // Same late-fine filter without load options, returned unpaged.
                return result.MatchWithValue(data => Results.Ok(data.Data.Where(x => x.IsLateFine)), _ => CustomResults.Problem(result));
            })
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(new Asp.Versioning.ApiVersion(1)).Build())
            .MapToApiVersion(1)
            .WithTags("AnnualReturns")
            .WithName("LateAnnualReturnSubmit")
            .Produces(StatusCodes.Status200OK)
           .ProducesProblem(StatusCodes.Status400BadRequest)
           .ProducesProblem(StatusCodes.Status500InternalServerError)
           .RequireAuthorization();
            
        }
    }
}
