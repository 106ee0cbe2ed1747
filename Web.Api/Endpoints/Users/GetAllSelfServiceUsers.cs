/*
 * Serves a POST that loads the full self-service user list through MediatR and, when the body
 * carries DevExtreme load options, shapes that list in memory before returning it. The query takes
 * no input, so the body only changes the form of the response, never what the handler loads. A
 * failed result becomes a problem response in either branch.
 */
using Application.Abstractions.ExceptionHandlers;
using Application.Handlers.Queries.Users.GetAllUser;
using Application.Models;
using Application.Models.UserDto;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.ResponseModel;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Web.Api.Extensions;

namespace Web.Api.Endpoints.Users;

internal sealed class GetAllSelfServiceUsers : IEndpoint
{
    public void MapEndpoint(IEndpointRouteBuilder app)
    {
        app.MapPost("api/v{version:apiVersion}/users/get-all-self-service-users",
                async ([FromBody] UserLoadoptionDto request, ISender sender, CancellationToken cancellationToken) =>
                {
                    var query = new GetAllSelfServiceUserQuery();
                    
                    var result = await sender.Send(query, cancellationToken);

                    // Null load options return the plain list. Otherwise DataSourceLoader applies
                    // the filter, sort and paging held in the options to the already loaded list
                    // and wraps the outcome in a LoadResult.
                    if (request.LoadOptions is not null)
                    {
                        return result.MatchWithValue(data =>
                            {
                                LoadResult response = DataSourceLoader.Load(data, request.LoadOptions);
                                return Results.Ok(response);
                            },
                            _ => CustomResults.Problem(result));
                    }

                    return result.MatchWithValue(
                        data =>
                        {
                            // Typed as a List so the success body matches the declared Produces
                            // metadata.
                            List<ApplicationUserDto> response = data;

                            return Results.Ok(response);
                        },
                        _ => CustomResults.Problem(result));
                    
                })
            .WithName("GetAllSelfServiceUsers")
            .WithTags("Users")
            .RequireAuthorization()
            .Produces<List<ApplicationUserDto>>()
            .ProducesProblem(StatusCodes.Status400BadRequest)
            .ProducesProblem(StatusCodes.Status500InternalServerError)
            .WithApiVersionSet(app.NewApiVersionSet().HasApiVersion(1).Build())
            .MapToApiVersion(1);
    }
}
