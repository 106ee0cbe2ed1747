/*
 * Maps a version-1, authorized POST endpoint that lists annual returns for the tax year given in
 * the body, sending the query through ISender. If load options are supplied, only the Data part of
 * the result is shaped by DevExtreme's DataSourceLoader for paging, sorting and filtering.
 * Otherwise the full value is returned unchanged, and failures map to a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Models.EmployerReturn;
using Asp.Versioning.Builder;
using Asp.Versioning.Conventions;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using Web.Api.Endpoints.AnnualReturn;

namespace Web.Api.Endpoints.AnnualReturn;

public class GetAnnualReturnsList : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-all-annual-returns-list",
                async(
                [FromBody]Application.Models.GetAnnualReturnRequestDto request,
                ISender sender,
                CancellationToken cancellationToken) =>
                {
                    // The tax year is the only input the query receives, so the load options never
                    // reach the handler.
                    var query = new Application.Handlers.Queries.GetAnnualReturn.GetAnnualReturnListQuery
                                        (request.taxYear);
                    var result = await sender.Send(query, cancellationToken);
                    // Null options means no shaping, and the client gets the complete result value
                    // rather than a loader response.
                    if(request.LoadOptions != null)
                    {
                        return result.MatchWithValue(data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)), _ => CustomResults.Problem(result));
                    }
                    return result.MatchWithValue(data => Results.Ok(data), _ => CustomResults.Problem(result));
                })
                .WithTags("Returns")
                .WithName("GetAnnualReturnsList")
                .Produces(StatusCodes.Status200OK)
                .ProducesProblem(StatusCodes.Status400BadRequest)
                .ProducesProblem(StatusCodes.Status500InternalServerError)
                .RequireAuthorization()
                .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .MapToApiVersion(1);
    }
}
