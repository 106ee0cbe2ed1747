/*
 * Maps an authenticated POST that reads income, deduction and period fields from the JSON body,
 * passes them as a ComputedTaxCommand through MediatR, and returns the handler's value as 200 or a
 * problem response.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Commands.ComputedTax;
using Application.Helper;
using Application.Models;
using Application.Models.TaxCompute;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;


namespace Web.Api.Endpoints.Users
{
    internal sealed class TaxCalculator : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app
               .MapPost("api/v{version:apiVersion}/computetax/compute-direct-assessment-tax", async ([FromBody] ComputedTaxRequest request, ISender sender, CancellationToken cancellationToken) =>
               {
                   // All ten values go in by position, so swapping two fields of the same type,
                   // such as HousingFund and LifeAssurance, would still compile yet compute with
                   // the wrong figures.
                   var command = new ComputedTaxCommand(request.GrossIncome, request.OtherTaxableIncome, request.NoOfMonths, request.TaxFiscalPeriod, request.HealthInsurance,
                       request.HousingFund, request.LifeAssurance, request.Pension, request.Gratuity, request.PayerUtin);
                   var result = await sender.Send(command, cancellationToken);
                   return result.MatchWithValue(
                       data => Results.Ok(data),
                       _ => CustomResults.Problem(result));
               })
               .RequireAuthorization()
               .WithName("ComputeDirectAssessmentTax")
               .WithTags("Assessment")
               .Produces<Response<TaxComputeResponseDto>>()
               .ProducesProblem(StatusCodes.Status400BadRequest)
               .ProducesProblem(StatusCodes.Status500InternalServerError)
               .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
               .HasApiVersion(1)
               .MapToApiVersion(1);
        }
    }
}
