/*
 * Looks up Identity users through UserManager by email or by id; a null email gives a null user
 * without a lookup.
 */
using Application.Abstractions.EntityRepositories.Users;
using Domain.Application.Entities.Users;
using Microsoft.AspNetCore.Identity;

namespace Infrastructure.Repositories;

public sealed class UserRespository(UserManager<User> userManager) : IUserRespository
{
    public Task<User> GetByEmailAsync(string email) => email is null ? Task.FromResult<User>(null) : userManager.FindByEmailAsync(email);

    public Task<User> GetByIdAsync(Guid id) => userManager.FindByIdAsync(id.ToString());
}
