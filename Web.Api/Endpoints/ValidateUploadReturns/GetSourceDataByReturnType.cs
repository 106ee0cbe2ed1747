/*
 * Returns the temporarily stored upload rows for a batch, selected by return type and payer,
 * through a versioned POST route that requires authorization. The query result wraps an IQueryable
 * of untyped rows. When the body carries DevExtreme load options, the rows go through
 * DataSourceLoader so the client's filtering, sorting, paging and grouping are applied. Otherwise
 * the sequence is returned as is.
 */
using ErrorOr;
using Microsoft.AspNetCore.Http.HttpResults;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Application.Models;
using MediatR;
using Application.Handlers.Queries.ValidateUploadedReturns;
using Application.Abstractions;
using Application.Abstractions.Authentication;
using Application.Handlers.Queries.UploadTempFile;
using DevExtreme.AspNet.Data;
using Application.Helper;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.ValidateUploadReturns;

public sealed class GetSourceDataByReturnType : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-temp-uploadedFile-by-batchId", async (
                [FromBody] SourceDataByReturnTypeRequest request,
                ISender sender) =>
            {
                // Only the Data member of this Response wrapper is sent back, in both branches
                // below.
                ErrorOr<Response<IQueryable<object>?>> result =
                    await sender.Send(new GetSourceDataByReturnTypeQuery(request.returnType, request.batchId, request.payerUtin));
                
                // Null options mean the caller wants the whole unshaped set, and this check keeps
                // Load from being called without options.
                if (request.loadOptions != null)
                {
                    return result.MatchWithValue(
                        data => TypedResults.Ok(DataSourceLoader.Load(data.Data, request.loadOptions)),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
                }

                return result.MatchWithValue(
                    data => TypedResults.Ok(data.Data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .WithTags("Assessment")
            .WithName("GetSourceDataByReturnType")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1)
            .RequireAuthorization();
    }
}
