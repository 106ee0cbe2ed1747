/*
 * Exposes a versioned POST route that requires authorization and validates a payer's uploaded
 * returns for a return type, tax year and month. It sends a query through MediatR and replies with
 * 200 OK carrying the validation response, or with a problem result built from the errors.
 */
using ErrorOr;
using Application.Handlers.Queries.ValidateUploadedReturns;
using Microsoft.AspNetCore.Http.HttpResults;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Application.Helper;
using MediatR;
using Application.Models;
using Application.Abstractions;
using Application.Abstractions.Authentication;
using DevExtreme.AspNet.Data;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.ValidateUploadReturns;

public sealed class Endpoint : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/validate-upload-returns", async (
        [FromBody] ValidateUploadedReturnsRequest request,
        ISender sender) =>
        {
            // Only these four fields of the body are forwarded, and the handler that the sender
            // resolves decides the outcome.
            ErrorOr<ValidateUploadedReturnResponseDto> result = await sender.Send(new GetValidateUploadedReturnsQuery(request.payerUtin, request.returnType, request.taxYear, request.monthId));

            // The error branch ignores its argument and passes the whole ErrorOr result to
            // Problem, not the single value it is given.
            return result.MatchWithValue(
                data => TypedResults.Ok(data),
                _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
        })
        .WithTags("Assessment")
        .WithName("ValidateUploadReturns")
        .Produces(StatusCodes.Status200OK)
        .ProducesProblem(StatusCodes.Status400BadRequest)
        .ProducesProblem(StatusCodes.Status500InternalServerError)
        .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
        .MapToApiVersion(1)
        .RequireAuthorization();
    }
}
