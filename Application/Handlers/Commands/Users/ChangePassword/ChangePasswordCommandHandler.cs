/*
 * Changes the password of the user named by IUserContext, not by the command. Both passwords must
 * be present. Identity's ChangePasswordAsync then checks the current password and sets the new
 * one. A successful change also clears MustChangePassword, the flag CreateAdminUserCommandHandler
 * sets on new admins.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.ChangePassword;

internal sealed class ChangePasswordCommandHandler(UserManager<User> userManager, IUserContext userContext, ILogger<ChangePasswordCommandHandler> logger)
    : ICommandHandler<ChangePasswordCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(ChangePasswordCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(request.CurrentPassword) || string.IsNullOrEmpty(request.NewPassword))
        {
            return Errors.Common.Validation("Users.PasswordMissing", "The current and the new password are required.");
        }

        try
        {
            // No user id in the context and an id with no stored user both end as NotFound.
            var user = userContext.UserId is null ? null : await userManager.FindByIdAsync(userContext.UserId);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", "User not found");
            }

            var changed = await userManager.ChangePasswordAsync(user, request.CurrentPassword, request.NewPassword);
            if (!changed.Succeeded)
            {
                // Each Identity error becomes one validation error, so a new password that breaks
                // several rules returns them all.
                return changed.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The update runs only when the flag was set, so an ordinary change causes no second
            // write.
            if (user.MustChangePassword)
            {
                user.MustChangePassword = false;
                await userManager.UpdateAsync(user);
            }

            return new MessageClass { StatusId = 1, Message = "Password changed." };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while changing the password of user {UserId}", userContext.UserId);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
