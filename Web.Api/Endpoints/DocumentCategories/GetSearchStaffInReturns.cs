/*
 * Exposes an authorized, version-1 POST endpoint that searches staff for a tax agent and tax year
 * through MediatR, then returns the matches, shaped by DevExtreme load options when the body
 * supplies them.
 */
using Application.Handlers.Queries.SearchStaffInReturns;
using Application.Models;
using Domain.Application.Entities;
using DevExtreme.AspNet.Data;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.DocumentCategories;
public sealed class GetSearchStaffInReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app) => app.MapPost("api/v{version:apiVersion}/get-search-staff-in-returns", async (
        [FromBody] SearchStaffInReturnsRequestDto requestDto,
        ISender sender, CancellationToken cancellationToken) =>
    {
        // Only taxAgentUtin and taxYear from the body reach the query; the load options are
        // applied afterwards to whatever data the handler returns.
        var result = await sender.Send(new GetSearchStaffInReturnsQuery(requestDto.taxAgentUtin, requestDto.taxYear), cancellationToken);
        // A null loadOptions returns data.Data unchanged; otherwise DataSourceLoader filters,
        // sorts, pages or groups it according to the options. Errors in either branch become a
        // problem response built from the full result.
        if (requestDto.loadOptions != null)
            return result.MatchWithValue(
                data => Results.Ok(DataSourceLoader.Load(data.Data, requestDto.loadOptions)),
                _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        else
            return result.MatchWithValue(
                data => Results.Ok(data.Data),
                _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
    })
    .WithName(nameof(GetSearchStaffInReturns))
    .WithTags(Tags.Assessment)
    .RequireAuthorization()
    .Produces(StatusCodes.Status200OK)
    .ProducesProblem(StatusCodes.Status400BadRequest)
    .ProducesProblem(StatusCodes.Status500InternalServerError)
    .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()) // Versioning for endpoints
    .MapToApiVersion(1);
}
