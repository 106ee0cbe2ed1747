/*
 * Exposes an authorised POST route that returns failed staff registrations from a MediatR query.
 * The query takes nothing from the body. The body's LoadOptions only shape the returned data
 * through DevExtreme's DataSourceLoader, and without them the data is returned unchanged. A failed
 * result becomes a problem response.
 */
using Application.Handlers.Queries.GetDisplayFailedStaff;
using Application.Models;
using DevExtreme.AspNet.Data;
using MediatR;
using Web.Api.Extensions;
using A = Application.Abstractions.ExceptionHandlers;

namespace Web.Api.Endpoints.Employer;

public class GetDisplayFailedStaffRegistration : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {

        app.MapPost("api/v{version:apiVersion}/get-failed-staff-registration", async ([FromBody] GetFailedStaffRegistrationDto request, ISender sender, CancellationToken cancellationToken) =>
        {

            var query = new GetFailedStaffRegistrationQuery();

            var result = await sender.Send(query, cancellationToken);

            // The query has already run by this point, so load options filter or page only the
            // data it returned.
            if (request.LoadOptions != null)
            {
                // The error lambda ignores its argument and passes the whole result to
                // CustomResults.Problem.
                return result.MatchWithValue(
              data => Results.Ok(DataSourceLoader.Load(data.Data, request.LoadOptions)), _ => A.CustomResults.Problem(result));

            }
            return result.MatchWithValue(data => Results.Ok(data.Data),

                _ => A.CustomResults.Problem(result));
        })
            .RequireAuthorization()
            .WithTags("Employer")
            .WithName("GetFailedStaffRegistration")
            .Produces(StatusCodes.Status200OK)
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
