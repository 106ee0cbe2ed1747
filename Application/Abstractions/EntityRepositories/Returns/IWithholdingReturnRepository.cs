/*
 * Adds two withholding-return list queries to the generic repository: one filtered by financial
 * flag, agent, month and optional upload or relief flags, one projecting a supplied query.
 */
using Application.Abstractions.GenericRepository;
using Application.Models.Withholding;
using Domain.Application.Entities;

namespace Application.Abstractions.EntityRepositories.Returns;

public interface IWithholdingReturnRepository : IGenericRepository<WithholdingReturn>
{
    Task<List<WithholdingResponse>> WithholdingReturnListAsync(bool isFinancial, Guid taxAgentId, int monthId, bool? filterByFileUploaded = null, bool? filterByTaxRelief = null);

    Task<List<WithholdingResponse>> WithholdingResponsesAsync(IQueryable<WithholdingReturn> returns, CancellationToken cancellationToken = default);
}
