/*
 * Finds a user by id through UserManager, reads the user's role names, and returns the menu list
 * that PermissionMenu.ForRolesAsync builds for those roles. A blank id is rejected before the
 * lookup, an unknown id gives NotFound, and exceptions are logged and returned as a database
 * error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Dtos;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Permission;

internal sealed class GetPermissionQueryHandler(UserManager<User> userManager, IUnitOfWork unitOfWork, ILogger<GetPermissionQueryHandler> logger)
    : IQueryHandler<GetPermissionQuery, List<MenuSetup>>
{
    public async Task<ErrorOr<List<MenuSetup>>> Handle(GetPermissionQuery request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.UserId))
        {
            return Errors.Common.Validation("Users.UserIdMissing", "The user id is required.");
        }

        try
        {
            var user = await userManager.FindByIdAsync(request.UserId);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", $"No user has the id {request.UserId}.");
            }

            // The roles are read first and then passed on, so the menu reflects the user's roles
            // at the moment of the call.
            return await PermissionMenu.ForRolesAsync(unitOfWork, await userManager.GetRolesAsync(user), cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while reading the permissions of user {UserId}", request.UserId);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
