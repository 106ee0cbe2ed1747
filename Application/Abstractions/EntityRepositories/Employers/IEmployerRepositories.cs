/*
 * Declares five repository interfaces that add no members of their own; each binds the generic
 * repository to one employer entity so it can be injected separately.
 */
using Application.Abstractions.GenericRepository;
using Domain.Application.Entities;

namespace Application.Abstractions.EntityRepositories.Employers;

public interface IEmployerAnnualReturnsRepository : IGenericRepository<EmployerAnnualReturns>;

public interface IEmployerReturnRepository : IGenericRepository<EmployerReturns>;

public interface IEmployerFormAReturnsRepository : IGenericRepository<EmployerFormAReturns>;

public interface IEmployerMonthlyReturnsRepository : IGenericRepository<EmployerMonthlyReturns>;

public interface IEmployerSupportRepository : IGenericRepository<EmployerSupportDoc>;
