/*
 * Each implementation maps its own routes; EndpointExtensions finds them all and calls them.
 */
namespace Web.Api.Endpoints;

public interface IEndpoint
{
    void MapEndpoint(IEndpointRouteBuilder app);
}
