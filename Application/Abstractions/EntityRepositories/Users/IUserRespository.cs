/*
 * Looks up a user either by email or by id.
 */
using Domain.Application.Entities.Users;

namespace Application.Abstractions.EntityRepositories.Users;

public interface IUserRespository
{
    Task<User> GetByEmailAsync(string email);

    Task<User> GetByIdAsync(Guid id);
}
