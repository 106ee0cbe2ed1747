/*
 * Exposes a versioned GET endpoint that requires authorization. It takes a tax year from the query
 * string, wraps it in ValidateDataFormSubmissionQuery and sends it through MediatR. The handler's
 * message is then returned to the caller.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.DataForm.ValidateDataFormSubmission;
using Application.Helper;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Web.Api.Extensions;
using Web.Api.OpenApi;

namespace Web.Api.Endpoints.Employer;

public sealed class ValidateDataFormSubmission : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        var apiVersionSet = app.NewApiVersionSet()
           .HasApiVersion(new Asp.Versioning.ApiVersion(1))
          .Build();

        app
            .MapGet("api/v{version:apiVersion}/check-data-form", async (string taxYear, ISender sender, CancellationToken cancellationToken) =>
            {
                // taxYear is a non-nullable string parameter, so minimal API binding rejects a
                // request that lacks it with 400 before this line runs. The value itself is passed
                // through without parsing.
                var query = new   ValidateDataFormSubmissionQuery(taxYear);

                // The query is dispatched with the request's cancellation token.
                var result = await sender.Send(query, cancellationToken);

                // The handler's message is wrapped in 200 OK, and errors become a problem
                // response.
                return result.MatchWithValue(
                       message => Results.Ok(message),
                       _ => result.Problem());
            }).Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
             .WithName("CheckDataFormSubmission")
            .WithTags("Employer")
                .RequireAuthorization()
             .WithApiVersionSet(apiVersionSet)
            .MapToApiVersion(1);
    }
}
