/*
 * Exposes a POST endpoint for dual income tax returns that accepts the same view model as the
 * direct taxpayer endpoint but wraps it in ProcessTaxpayerDualTaxReturnCommand, so a different
 * command reaches the handler.
 */
namespace Web.Api.Endpoints.Assessments;

public class ProcessTaxPayerDualTaxReturn : IEndpoint
{
 
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
                app.MapPost("api/v{version:apiVersion}/process-tax-payer-dual-income-tax-returns", async (
                  [FromBody] DirectTaxPayerIncomeTaxReturnsViewModel request,
                  ISender sender,
                  CancellationToken cancellationToken) =>
                {
                    var command = new ProcessTaxpayerDualTaxReturnCommand(request);

                    var result = await sender.Send(command, cancellationToken);
                    // The 400 and 500 entries below only document possible responses for OpenAPI;
                    // the status actually sent on failure comes from CustomResults.Problem.
                    return result.MatchWithValue(
                     data => Results.Ok(data),
                     _ => CustomResults.Problem(result));


                })
                .RequireAuthorization()
                .WithName("ProcessTaxPayerDualIncomeTaxReturns")
                .Produces<Response<GenerateInvoiceResponse>>(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithTags(Tags.Assessment)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1); ;
        
    }
   
}
