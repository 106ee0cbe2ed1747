/*
 * Registers an authorized version-1 POST endpoint that takes a multipart form upload and sends its
 * file through MediatR as a ProcessImportedEmployeeRegistrationCommand. On success it returns 200
 * OK with the handler's data, otherwise a problem response built from the failed result.
 */
using Application.Handlers.Commands.Payers.ProcessImportedEmployee;
using Asp.Versioning.Conventions;
using MediatR;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.IndividualPayers;

internal class ProcessImportedEmployeeRegistrationExcel : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        _ = app.MapPost("api/v{version:apiVersion}/process-imported-employee-registration"
            , async (HttpRequest request, ISender sender, CancellationToken cancellationToken) =>
            {
                // Only the first uploaded file is used.
                var file = request.Form.Files.FirstOrDefault();
                // With no uploaded file, FirstOrDefault yields null, so the command is sent with a
                // null File.
                var command = new ProcessImportedEmployeeRegistrationCommand
                {
                    File = file
                };

                var result = await sender.Send(command, cancellationToken);

                // The failure branch passes the whole result to CustomResults.Problem rather than
                // the lambda's argument.
                return result.MatchWithValue(
                    data => Results.Ok(data),
                    _ => Application.Abstractions.ExceptionHandlers.CustomResults.Problem(result));
            })

            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build()).MapToApiVersion(1)
            .WithName("ProcessImportedEmployeeRegistration")
            .WithTags("IndividualPayers")
            .RequireAuthorization()
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError);
    }
}
