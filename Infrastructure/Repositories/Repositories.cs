/*
 * Gives each entity a repository over the ApplicationDbContext; the entity-specific classes only
 * bind the generic one to an entity type and its interface. Reads return IQueryable, so callers
 * can add filters that run as one query when enumerated. Writes are only staged in the change
 * tracker until SaveChangesAsync.
 */
using System.Linq.Expressions;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Month;
using Application.Abstractions.GenericRepository;
using Domain.Application.Entities;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public class GenericRepository<T>(ApplicationDbContext context) : IGenericRepository<T> where T : class
{
    protected readonly ApplicationDbContext Context = context;

    public IQueryable<T> Get(Expression<Func<T, bool>> predicate) => Context.Set<T>().Where(predicate);

    public IQueryable<T> GetAll() => Context.Set<T>();

    public async Task AddAsync(T entity) => await Context.Set<T>().AddAsync(entity);

    /// <summary>
    /// Update marks the whole entity as modified, so every column is written on the next save.
    /// </summary>
    public void Update(T entity) => Context.Set<T>().Update(entity);

    /// <summary>
    /// Saves all pending changes in the context, not only those for this entity type.
    /// </summary>
    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Context.SaveChangesAsync(cancellationToken);
}

public sealed class EmployerAnnualReturnsRepository(ApplicationDbContext context) : GenericRepository<EmployerAnnualReturns>(context), IEmployerAnnualReturnsRepository;

public sealed class EmployerReturnRepository(ApplicationDbContext context) : GenericRepository<EmployerReturns>(context), IEmployerReturnRepository;

public sealed class EmployerFormAReturnsRepository(ApplicationDbContext context) : GenericRepository<EmployerFormAReturns>(context), IEmployerFormAReturnsRepository;

public sealed class EmployerMonthlyReturnsRepository(ApplicationDbContext context) : GenericRepository<EmployerMonthlyReturns>(context), IEmployerMonthlyReturnsRepository;

public sealed class EmployerSupportRepository(ApplicationDbContext context) : GenericRepository<EmployerSupportDoc>(context), IEmployerSupportRepository;

public sealed class MonthsRepository(ApplicationDbContext context) : GenericRepository<Months>(context), IMonthsRepository;
