namespace Application.Dapper;

// Injected by GetAnnualReturnDetailQueryHandler, which calls none of its members.
public interface IDapperFactory;
