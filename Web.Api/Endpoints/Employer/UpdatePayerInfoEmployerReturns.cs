/*
 * Exposes a versioned POST endpoint that requires authorization. It takes an
 * EmployerReturnsPayInfoDto body, copies its fields one to one into
 * UpdatePayerInfoInEmployerReturnsCommand and sends that through MediatR. This keeps the request
 * contract separate from the command type. The endpoint is grouped under the Admin tag in OpenAPI,
 * while its neighbours use Returns or Employer.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.AnnualReturn.EmployerAnnualReturn;
using Application.Handlers.Queries.DataForm.ValidateDataFormSubmission;
using Application.Helper;
using Application.Models;
using Application.Models.EmployerReturn;
using ErrorOr;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Web.Api.Extensions;
using Web.Api.OpenApi;

namespace Web.Api.Endpoints.Employer;
public class UpdatePayerInfoEmployerReturns : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        var apiVersionSet = app.NewApiVersionSet()
         .HasApiVersion(new Asp.Versioning.ApiVersion(1))
         .Build();

        app.
        MapPost("api/v{version:apiVersion}/update-payer-info-employer-return", async ([FromBody] EmployerReturnsPayInfoDto request, ISender sender, CancellationToken cancellationToken) =>
            {

                // Only these eight fields are carried over, so a field added to the DTO reaches
                // the handler only if it is also copied here.
                var command = new UpdatePayerInfoInEmployerReturnsCommand
                {
                    PayerUtin = request.PayerUtin,
                    
                    TaxYear = request.TaxYear,
                    
                    CourtesyTitle= request.CourtesyTitle,

                    Area = request.Area,

                    City = request.City,

                    Number = request.Number,

                    Salutation = request.Salutation,

                    VerifiedAmountPaid = request.VerifiedAmountPaid
                };

                    // The cancellation token is forwarded so that an aborted request can stop the
                    // handler.
                    var result = await sender.Send(command, cancellationToken);

                // A success value is returned as 200 OK, and any error is mapped to a problem
                // response.
                return result.MatchWithValue(
                       data => Results.Ok(data),
                       _ => result.Problem());
            }).Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithName("UpdatePayerInfoEmployerReturn")
            .WithTags("Admin")
            .RequireAuthorization()
            .WithApiVersionSet(apiVersionSet)
            .MapToApiVersion(1);
        }
}
