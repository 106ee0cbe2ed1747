/*
 * Forwards an admin's request for one annual return's detail to MediatR. It returns the success
 * value as 200 OK, or a problem response built from the failed result.
 */
using Application.Handlers.Queries.AnnualReturnDetail;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public class GetAnnualReturnDetail : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The JSON body binds straight to the query, which is sent unchanged, so any field the
        // query type defines comes from the client.
        app.MapPost("api/v{version:apiVersion}/get-annual-return-detail", async (
                [FromBody] GetAnnualReturnDetailQuery query,
                ISender sender,
                CancellationToken cancellationToken) =>
            {
                var result = await sender.Send(query, cancellationToken);

                // On failure, the whole result goes to CustomResults.Problem; the lambda's
                // argument is not used.
                return result.MatchWithValue(data => Results.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .RequireAuthorization(policy => policy.RequireRole("Admin"))    
            .WithName(nameof(GetAnnualReturnDetail))
            .WithTags("AdminReturns")
            .Produces<Application.Models.EmployerReturn.EmployerReturnsAnnualDetailsResponseDto>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
