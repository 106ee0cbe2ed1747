/*
 * Accepts a multipart upload that imports a withholding return on a versioned, authorized POST
 * route. The files come from the form and the return parameters come from a JSON header. Both are
 * packed into an import command sent through ISender, and its result becomes 200 with the data or
 * a problem response.
 */
using Asp.Versioning.Conventions;

namespace Web.Api.Endpoints.WithholdingReturns
{
    public class WithHoldingReturn : IEndpoint
    {
        public void MapEndpoint(IEndpointRouteBuilder app)
        {
            app.MapPost("api/v{version:apiVersion}/import-with-holding-return", async (HttpRequest request, ISender sender,
                CancellationToken cancellationToken) =>
            {
                // The first uploaded file becomes the main file, and the same collection,
                // including that first file, is also passed as attachments. With no files, File is
                // null and AttachedFiles is empty.
                var file = request.Form.Files.FirstOrDefault();
                // Extract multiple attachments
                var attachedFiles = request.Form.Files;

                // The parameters travel in a request header, not a form field, and a missing
                // header gives an empty string here.
                var returnsPropertyJson = request.Headers["selectedReturnParameters"].ToString();
                // Deserialize the JSON back into the object
                var selectedReturn = JsonConvert.DeserializeObject<SelectedReturnParametersDto>(returnsPropertyJson);

                // A null deserialization result ends the request with a validation problem before
                // any command is built.
                if (selectedReturn == null)
                {
                    return ExceptionHandlers.CustomResults.Problem(Errors.Common.Validation(string.Empty, "Invalid parameter, kindly try again later."));
                }

                var command = new ImportWithHoldingReturnCommand
                {
                    File = file,
                    AttachedFiles = attachedFiles,
                    ReturnsProperty = selectedReturn
                };

                var result = await sender.Send(command, cancellationToken);

                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => ExceptionHandlers.CustomResults.Problem(result)
                );
            })

            .WithName("ImportWithholdingReturn")
             .WithTags("Returns")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
        }
    }
}
