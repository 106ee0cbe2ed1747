/*
 * Returns the active fiscal periods of one transaction type, ordered by year and then by start
 * date within a year. They are FiscalPeriod entities loaded without tracking and wrapped in an
 * in-memory IQueryable. A blank or whitespace type is rejected before any query runs, and failures
 * are logged and reported as a database error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.FiscalPeriods;

internal sealed class GetFiscalPeriodQueryHandler : IQueryHandler<GetFiscalPeriodQuery, Response<IQueryable<FiscalPeriod>>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetFiscalPeriodQueryHandler> _logger;

    public GetFiscalPeriodQueryHandler(IUnitOfWork unitOfWork, ILogger<GetFiscalPeriodQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<IQueryable<FiscalPeriod>>>> Handle(GetFiscalPeriodQuery request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.TransType))
        {
            return Errors.Common.Validation("FiscalPeriod.TransType", "Transaction type is required.");
        }

        try
        {
            // The type is compared as given, without trimming, so surrounding spaces or a
            // different case match only as far as the database's comparison allows.
            var periods = await _unitOfWork.Set<FiscalPeriod>()
                .Where(x => x.IsActive && x.TransType == request.TransType)
                .OrderBy(x => x.Year).ThenBy(x => x.StartDate)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            return Response<IQueryable<FiscalPeriod>>.Success(periods.AsQueryable());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving the active fiscal periods for {TransType}", request.TransType);
            return Errors.Infrastructure.DatabaseError("FiscalPeriod.Active", "Failed to process request");
        }
    }
}
