using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.GetAnnualReturn;
using Application.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.AnnualReturn;

public class SendReturnsAcknowledgedmentMail : IEndpoint
{
    /// <summary>
    /// Triggers an acknowledgement mail for a filed return. It copies the body's fields into a
    /// query, sends it through MediatR and maps the result to 200 or a problem response.
    /// </summary>
    public void MapEndpoint(IEndpointRouteBuilder app) => app.MapPost("api/v{version:apiVersion}/send-returns-acknowledgedment-mail", async (
        [FromBody] SendReturnsAcknowledgedmentRequestDto request, ISender sender, CancellationToken cancellationToken) =>
    {
        // The five values are passed by position, so their order here must match the query's
        // constructor parameters. Two values of the same type that are swapped would still
        // compile.
        var query = new SendReturnsAcknowledgedmentMailQuery(request.WhtTransReferenceNumber,
            request.Month, request.TaxAgentUtin, request.TypeOfReturn, request.TaxYear);
        var result = await sender.Send(query, cancellationToken);

        return result.MatchWithValue(
            data => Results.Ok(data),
            _ => result.Problem()
        );
    })
            .RequireAuthorization()
            .WithName("SendReturnsAcknowledgedmentMail")
            .WithTags("Returns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
                .MapToApiVersion(1);
}
