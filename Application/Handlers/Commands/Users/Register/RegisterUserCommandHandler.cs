/*
 * Registers an individual user. Email and password are required and the email must be unused. A
 * random ten-digit payer UTIN that no user has is drawn. Identity then creates the user with the
 * password, and the Individual role is added. The new id is returned; Identity errors come back as
 * validation errors and exceptions as a generic infrastructure error.
 */
using Application.Abstractions.Authentication;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.Register;

internal sealed class RegisterUserCommandHandler(UserManager<User> userManager, ILogger<RegisterUserCommandHandler> logger)
    : ICommandHandler<RegisterUserCommand, string>
{
    public async Task<ErrorOr<string>> Handle(RegisterUserCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrEmpty(request.Password))
        {
            return Errors.Common.Validation("Users.EmailOrPasswordMissing", "Email and password are required.");
        }

        try
        {
            if (await userManager.FindByEmailAsync(request.Email) is not null)
            {
                return Errors.Common.Conflict("Users.EmailNotUnique", "The email is already in use.");
            }

            // The payer's UTIN identifies the account in the payer routes and the returns it files.
            string payerUtin;
            // Each draw is checked against the stored users and redrawn until no one has it.
            do
            {
                // NextInt64's upper bound is exclusive, so values run from 1000000000 to
                // 9999999999: always ten digits, never a leading zero.
                payerUtin = Random.Shared.NextInt64(1_000_000_000, 10_000_000_000).ToString();
            }
            while (await userManager.Users.AnyAsync(u => u.PayerUtin == payerUtin, cancellationToken));

            // The email also serves as the user name, so Identity's user name rules apply to it
            // too.
            var user = new User
            {
                UserName = request.Email,
                Email = request.Email,
                FirstName = request.FirstName,
                LastName = request.LastName,
                PayerUtin = payerUtin
            };
            var created = await userManager.CreateAsync(user, request.Password);
            if (!created.Succeeded)
            {
                return created.Errors.Select(e => Errors.Common.Validation(e.Code, e.Description)).ToList();
            }

            // The role is added only once creation has succeeded.
            await userManager.AddToRoleAsync(user, Roles.Individual);
            return user.Id;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while registering user {Email}", request.Email);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
