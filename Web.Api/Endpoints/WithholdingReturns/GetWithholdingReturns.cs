/*
 * Exposes a versioned, authorized POST route that lists withholding returns for a tax year. The
 * body supplies the filter fields that are copied into the query, plus optional load options. When
 * load options are present, DataSourceLoader.Load shapes the returned data before it is sent.
 * Otherwise the data goes out as the handler returned it.
 */
using Asp.Versioning.Conventions;

namespace Web.Api.Endpoints.WithholdingReturns
{
    public class GetWithholdingReturns : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapPost("api/v{version:apiVersion}/get-withholding-returns", async ([FromBody] WithholdingReturnRequest request,
                ISender sender, CancellationToken cancellationToken) =>
            {
                // Only TaxYear and IsFinancial reach the handler, while LoadOptions is applied
                // here after the query returns.
                var query = new GetWithholdingReturnsQuery
                {
                    TaxYear = request.TaxYear,
                    IsFinancial = request.IsFinancial,
                };
                var result = await sender.Send(query, cancellationToken);
                // With null LoadOptions the request falls through to the second match below, which
                // returns the full unshaped data.
                if (request.LoadOptions is not null)
                {
                    return result.MatchWithValue(
                       data =>
                       {
                           var response = DataSourceLoader.Load(data, request.LoadOptions);
                           return Results.Ok(response);
                       },
                       _ => ExceptionHandlers.CustomResults.Problem(result)
                   );
                }
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => ExceptionHandlers.CustomResults.Problem(result)
                );
            })
            .RequireAuthorization()
            .WithName("Withholding")
            .WithTags("Returns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
        }
    }
}
