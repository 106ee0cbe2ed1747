/*
 * Signs a user in by email and password and returns a token with a profile. The user's roles are
 * read once and used three ways. ITokenProvider.Create builds the token and its expiry from them,
 * the first role becomes the profile's RoleName, and PermissionMenu.ForRolesAsync turns them into
 * the permission list. Exceptions are not caught here and pass to the caller.
 */
using Application.Abstractions.Authentication;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Users;
using Domain.Models;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using SharedKernel;

namespace Application.Handlers.Commands.Users.Login;

internal sealed class LoginUserCommandHandler(UserManager<User> userManager, ITokenProvider tokenProvider, IUnitOfWork unitOfWork)
    : ICommandHandler<LoginUserCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(LoginUserCommand request, CancellationToken cancellationToken)
    {
        // An empty email gives a null user, which fails the same check as a wrong password.
        var user = string.IsNullOrEmpty(request.Email) ? null : await userManager.FindByEmailAsync(request.Email);
        if (user is null || !await userManager.CheckPasswordAsync(user, request.Password))
        {
            // The same error covers an unknown email and a wrong password, so the reply does not
            // show which one was wrong.
            return Errors.Common.Unauthorized("Users.InvalidCredentials", "The email or password is incorrect.");
        }

        var roles = await userManager.GetRolesAsync(user);
        var (token, expiresAt) = tokenProvider.Create(user, roles);
        // A user with no roles gets a null RoleName. With several roles, only the first that
        // GetRolesAsync returns is shown.
        var role = roles.FirstOrDefault();
        // Nullable text fields such as FirstName, MerchantCode, StateName and SecretKey are sent
        // as empty strings instead of null. Id and IdentityId both carry the Identity user id.
        return new MessageClass
        {
            StatusId = 1,
            Message = "Login successful.",
            Data = new UserLoginResponse
            {
                Token = token,
                ExpiresAt = expiresAt,
                UserName = user.UserName,
                SecretKey = user.SecretKey ?? string.Empty,
                User = new UserProfile
                {
                    Id = user.Id,
                    IdentityId = user.Id,
                    PayerUtin = user.PayerUtin,
                    Email = user.Email,
                    FirstName = user.FirstName ?? string.Empty,
                    LastName = user.LastName,
                    ProfilePicture = user.ProfilePicture,
                    RoleName = role,
                    MerchantCode = user.MerchantCode ?? string.Empty,
                    StateName = user.StateName ?? string.Empty,
                    IsAccountActivated = user.IsAccountActivated,
                    MustChangePassword = user.MustChangePassword,
                    TaxPayerReferenceNo = user.TaxPayerReferenceNo,
                    TaxAgentReferenceNo = user.TaxAgentReferenceNo,
                    PhoneNumber = user.PhoneNumber
                },
                Permissions = await PermissionMenu.ForRolesAsync(unitOfWork, roles, cancellationToken)
            }
        };
    }
}
