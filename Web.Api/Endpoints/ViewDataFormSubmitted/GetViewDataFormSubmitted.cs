/*
 * Returns the employer data forms a payer submitted for a tax year, through a versioned POST route
 * that requires authorization and is tagged under Returns. The body's identifiers are copied into
 * a MediatR query, which is sent with the request's cancellation token. A successful sequence is
 * shaped by DevExtreme load options when the body supplies them, or else returned as is. Errors
 * become a problem result.
 */
using ErrorOr;
using Application.Handlers.Queries.ViewDataFormSubmitted;
using Microsoft.AspNetCore.Http.HttpResults;
using Asp.Versioning;
using Domain.Application.Entities.Employer;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Application.Abstractions.Authentication;
using DevExtreme.AspNet.Data;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.ViewDataFormSubmitted;

public class GetViewDataFormSubmitted : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/get-view-data-form-submitted", async (
                [FromBody] EmployerDataFormRequestDto request,
                ISender sender,
            CancellationToken cancellationToken) =>
            {
                // Only payer and tax year go into the query, and the load options stay here to be
                // applied after it returns.
                var query = new GetViewDataFormSubmittedQuery
                {
                    payerUtin = request.payerUtin,
                    taxYear = request.taxYear
                };

                // Unlike the two validation routes, this one forwards the cancellation token bound
                // from the request, so the handler can stop when the client disconnects.
                ErrorOr<IEnumerable<EmployerDataForm>> result = await sender.Send(query, cancellationToken);

                if (request.LoadOptions != null)
                {
                    return result.MatchWithValue(
                        data => TypedResults.Ok(DataSourceLoader.Load(data, request.LoadOptions)),
                        _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
                }

                return result.MatchWithValue(
                    data => TypedResults.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })
            .WithTags("Returns")
            .WithName("ViewDataFormSubmitted")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1)
            .RequireAuthorization();
    }
}
