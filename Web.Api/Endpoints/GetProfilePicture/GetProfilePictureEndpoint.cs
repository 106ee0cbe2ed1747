/*
 * Maps a version 1 POST route that takes a taxpayer reference number from the query string and
 * wraps it in a GetProfilePictureQuery. It sends the query through MediatR and turns the handler's
 * result into either a 200 response or a problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetProfilePicture;
using Asp.Versioning.Conventions;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.GetProfilePicture;

public class GetProfilePictureEndpoint : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        // The route needs an authorized caller; taxPayerRefNo is bound from the query string, not
        // from a request body.
        app.MapPost("api/v{version:apiVersion}/get-self-service-picture", async ([FromQuery] string taxPayerRefNo, ISender sender, CancellationToken cancellationToken) =>
        {
            var query = new GetProfilePictureQuery
            { 
                taxPayerRefNo = taxPayerRefNo
            };
            var result = await sender.Send(query, cancellationToken);
            // On success only the value's Data property is returned; a failed result is passed
            // whole to CustomResults.Problem.
            return result.MatchWithValue(
                      data => Results.Ok(data.Data),
                        _ => CustomResults.Problem(result)
                )
                ;
        })  
        .RequireAuthorization()
        .WithName("GetProfilePicture")
        .WithTags("IndividualPayers")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1);
    }
}
