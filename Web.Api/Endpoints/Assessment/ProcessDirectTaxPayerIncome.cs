/*
 * Exposes a POST endpoint that wraps the whole direct taxpayer income tax return view model in a
 * command and sends it through ISender. It returns 200 with the handler's data, or a problem
 * response built from the failed result.
 */
namespace Web.Api.Endpoints.Assessment;

public class ProcessDirectTaxPayerIncome : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/process-direct-tax-payer-income-tax-returns", async (
                  [FromBody] DirectTaxPayerIncomeTaxReturnsViewModel request,
                  ISender sender,
                  CancellationToken cancellationToken) =>
        {
            // No fields are checked here; the view model goes into the command as received.
            var command = new ProcessDirectTaxPayerIncomeCommand(request);

            var result = await sender.Send(command, cancellationToken);

            return result.MatchWithValue(
             data => Results.Ok(data),
             _ => CustomResults.Problem(result));

        })
              .RequireAuthorization()
                .WithName("ProcessDirectTaxPayerIncomeTaxReturn")
                .Produces<Response<GenerateInvoiceResponse>>(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithTags(Tags.Assessment)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }



}
