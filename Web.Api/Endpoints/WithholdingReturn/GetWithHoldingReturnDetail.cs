/*
 * Maps a versioned, authorized POST route that takes a withholding return detail query from the
 * JSON body. It sends the query through ISender and returns 200 with the data on success, or a
 * problem response built from the failed result.
 */
using Asp.Versioning.Conventions;

namespace Web.Api.Endpoints.WithholdingReturn
{
    public class GetWithHoldingReturnDetail : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapPost("api/v{version:apiVersion}/get-withholding-return-detail", async ([FromBody] GetWithholdingReturnDetailQuery query, ISender sender, CancellationToken cancellationToken) =>
            {
                // Send the query to fetch the data
                var result = await sender.Send(query, cancellationToken);

                // The failure lambda ignores its argument and builds the problem from the whole
                // result instead.
                return result.MatchWithValue(
                    data => Results.Ok(data),  // Return the data when successful
                    _ => ExceptionHandlers.CustomResults.Problem(result)  // Handle failure
                );
            })
            .WithName(nameof(GetWithHoldingReturnDetail))
            .WithTags("AdminReturns")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1)
            .RequireAuthorization();
        }
    }
}
