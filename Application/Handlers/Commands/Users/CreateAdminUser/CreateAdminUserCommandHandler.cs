/*
 * Creates an administrator account with a random password and mails the credentials. The email
 * must be present and not yet used. The user is created already activated, with the email marked
 * confirmed and MustChangePassword set. The user is then added to the Admin role and sent the user
 * name and password. The new user's id comes back in Data; any exception is logged and returned as
 * a generic infrastructure error.
 */
using System.Security.Cryptography;
using Application.Abstractions.Authentication;
using Application.Abstractions.Email;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.CreateAdminUser;

internal sealed class CreateAdminUserCommandHandler(UserManager<User> userManager, IEmailService emailService, ILogger<CreateAdminUserCommandHandler> logger)
    : ICommandHandler<CreateAdminUserCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(CreateAdminUserCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
        {
            return Errors.Common.Validation("Users.EmailMissing", "Email is required.");
        }

        try
        {
            if (await userManager.FindByEmailAsync(request.Email) is not null)
            {
                return Errors.Common.Conflict("Users.EmailNotUnique", "The email is already in use.");
            }

            // Upper, lower, digit and symbol, so the generated password passes Identity's default rules.
            var password = $"{Convert.ToBase64String(RandomNumberGenerator.GetBytes(9))}Aa1!";
            // MustChangePassword is reported in the login profile and cleared by
            // ChangePasswordCommandHandler once the user sets a password of their own.
            var user = new User
            {
                UserName = string.IsNullOrWhiteSpace(request.UserName) ? request.Email : request.UserName,
                Email = request.Email,
                FirstName = request.FirstName,
                PhoneNumber = request.PhoneNumber,
                IsAccountActivated = true,
                EmailConfirmed = true,
                MustChangePassword = true
            };
            // The password is 9 random bytes, which encode to 12 base64 characters, plus "Aa1!":
            // 16 characters in all. It is checked against Identity's rules here, and each failure
            // is returned as a validation error.
            var created = await userManager.CreateAsync(user, password);
            if (!created.Succeeded)
            {
                return created.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The role is added only after creation succeeds, as the stored user is needed for it.
            await userManager.AddToRoleAsync(user, Roles.Admin);
            // Only the mail holds the plain password; the response carries just the user id.
            await emailService.SendEmailAsync(user.Email, "Your administrator account",
                $"Dear {user.FirstName},\r\n\r\nAn administrator account has been created for you.\r\nUser name: {user.UserName}\r\nPassword: {password}\r\n\r\nPlease change this password when you first sign in.");
            return new MessageClass { StatusId = 1, Message = "Admin user created; the password has been sent by mail.", Data = user.Id };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while creating admin user {Email}", request.Email);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
