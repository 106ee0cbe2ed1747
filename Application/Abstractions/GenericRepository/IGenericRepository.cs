/*
 * Hands out queries as IQueryable so callers add EF Core operators and run them asynchronously,
 * plus add, update and save.
 */
using System.Linq.Expressions;

namespace Application.Abstractions.GenericRepository;

public interface IGenericRepository<T> where T : class
{
    IQueryable<T> Get(Expression<Func<T, bool>> predicate);

    IQueryable<T> GetAll();

    Task AddAsync(T entity);

    void Update(T entity);

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
