/*
 * Asks for the permission menu of the user with the given id.
 */
using Application.Abstractions.Messaging;
using Domain.Application.Dtos;

namespace Application.Handlers.Queries.Permission;

public class GetPermissionQuery : IQuery<List<MenuSetup>>
{
    public string UserId { get; set; }
}
