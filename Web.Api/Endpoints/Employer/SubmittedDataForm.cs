/*
 * Exposes a versioned POST endpoint that requires authorization. It binds the JSON body straight
 * to SubmitEmployerAnnualReturnCommand, with no mapping or checks here, and passes it to MediatR.
 * Any validation of the submission happens during model binding or in the handler.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.AnnualReturn.SubmitEmployerDataForm;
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

public sealed class SubmittedDataForm : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        var apiVersionSet = app.NewApiVersionSet()
            .HasApiVersion(new Asp.Versioning.ApiVersion(1))
            .Build();

        app
           .MapPost("api/v{version:apiVersion}/submit-employer-data-form", async ([FromBody] SubmitEmployerAnnualReturnCommand command, ISender sender, CancellationToken cancellationToken) =>
           {
               
               // The bound body object is sent as is, so the command's shape is the public request
               // contract.
               var result = await sender.Send(command, cancellationToken);

               // The handler's value becomes 200 OK, and its errors become a problem response.
               return result.MatchWithValue(
                      data => Results.Ok(data),
                      _ => result.Problem());
           }).Produces(StatusCodes.Status200OK)
           .ProducesProblem(StatusCodes.Status400BadRequest)
           .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithName("SubmitEmployerAnnual")
           .WithTags(nameof(Returns))
               .RequireAuthorization()
            .WithApiVersionSet(apiVersionSet)
           .MapToApiVersion(1);
    }
}
