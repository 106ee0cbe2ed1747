/*
 * Binds the generic repository to the Months entity for injection.
 */
using Application.Abstractions.GenericRepository;
using Domain.Application.Entities;

namespace Application.Abstractions.EntityRepositories.Month;

public interface IMonthsRepository : IGenericRepository<Months>;
