/*
 * Exposes an authorized, version-1 POST endpoint that fetches document categories through MediatR
 * and returns them either shaped by DevExtreme load options from the body or as the unshaped
 * sequence.
 */
using Application.Handlers.Queries.DocumentCategories;
using Application.Models;
using DevExtreme.AspNet.Data;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.DocumentCategories;
public sealed class GetDocumentCategory : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) => app.MapPost("api/v{version:apiVersion}/get-document-category", async (
        [FromBody] LoadOptionDto requestDto,
        ISender sender, CancellationToken cancellationToken) =>
    {
        // The query takes no arguments, so the request body affects only how the returned data is
        // shaped, not what is fetched.
        var query = new GetDocumentCategoryQuery();
        ErrorOr<Application.Helper.Response<IQueryable<DocumentCategoryResponseDto>>> result = await sender.Send(query, cancellationToken);
        // With load options, DataSourceLoader applies their filtering, sorting, paging and
        // grouping to the queryable before serialization; without them the whole sequence is
        // returned. In both branches an error result is passed whole to CustomResults.Problem.
        if (requestDto.loadOptions != null)
            return result.MatchWithValue(
                data => Results.Ok(DataSourceLoader.Load(data.Data, requestDto.loadOptions)),
                _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        else
            return result.MatchWithValue(
                data => Results.Ok(data.Data),
                _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
    })
    .WithName(nameof(GetDocumentCategory))
    .WithTags(Tags.Assessment)
    .RequireAuthorization()
    .Produces(StatusCodes.Status200OK)
    .ProducesProblem(StatusCodes.Status400BadRequest)
    .ProducesProblem(StatusCodes.Status500InternalServerError)
    .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()) // Versioning for endpoints
    .MapToApiVersion(1);
}
