/*
 * Resolves a tax agent reference number to the PayerUtin of a matching user. It then returns that
 * UTIN's return statistics from PayerReturnStatistics inside a MessageClass whose message totals
 * the returns counted. An unknown reference yields a NotFound error. Any exception raised along
 * the way is logged and returned as a database error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DashBoard.GetCompleteDashboardStatistics;

internal sealed class GetCompleteDashboardStatisticsQueryHandler : IQueryHandler<GetCompleteDashboardStatisticsQuery, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetCompleteDashboardStatisticsQueryHandler> _logger;

    public GetCompleteDashboardStatisticsQueryHandler(IUnitOfWork unitOfWork, ILogger<GetCompleteDashboardStatisticsQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(GetCompleteDashboardStatisticsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The query has no ordering, so FirstOrDefaultAsync takes whichever matching user
            // comes first. With no match the UTIN is null and the check below rejects it.
            var taxAgentUtin = await _unitOfWork.Set<User>().Where(u => u.TaxAgentReferenceNo == request.TaxAgentRefNumber)
                .Select(u => u.PayerUtin).FirstOrDefaultAsync(cancellationToken);
            if (string.IsNullOrEmpty(taxAgentUtin))
            {
                return Errors.Common.NotFound("TaxAgent", "No tax agent has this reference number");
            }

            var statistics = await PayerReturnStatistics.ForPayerAsync(_unitOfWork, taxAgentUtin, cancellationToken);
            // The statistics hold one row per kind and year, so summing their counts gives the
            // returns of all years together: rows counting 3 and 1 give "4 return(s) filed.".
            return new MessageClass
            {
                StatusId = 1,
                Message = $"{statistics.Sum(x => x.Count)} return(s) filed.",
                Data = new { TaxAgentUtin = taxAgentUtin, Returns = statistics },
            };
        }
        catch (Exception ex)
        {
            // The reference logged is the one from the request, because no UTIN may have been
            // found.
            _logger.LogError(ex, "An error occurred while retrieving dashboard statistics for tax agent {TaxAgentRefNumber}", request.TaxAgentRefNumber);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
