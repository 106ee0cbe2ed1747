using Application.Dapper;

namespace Infrastructure.Database;

/// <summary>
/// Implements IDapperFactory and is registered per scope in DependencyInjection.
/// </summary>
public sealed class DapperFactory : IDapperFactory;
