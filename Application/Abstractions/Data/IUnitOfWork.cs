/*
 * Gives access to any entity set and saves all pending changes.
 */
using Microsoft.EntityFrameworkCore;

namespace Application.Abstractions.Data;

public interface IUnitOfWork
{
    DbSet<T> Set<T>() where T : class;

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
