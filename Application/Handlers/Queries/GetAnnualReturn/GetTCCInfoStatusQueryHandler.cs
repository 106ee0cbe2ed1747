/*
 * Finds the newest tax clearance application for a taxpayer reference, optionally limited to one
 * tax year, and turns it into a MessageClass status. A blank reference is rejected before any
 * database work. If no application matches, the result is NotFound. Any exception from the query
 * is logged and returned as a database error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities;
using Domain.Application.Entities.DATccApplications;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReturn;

internal sealed class GetTCCInfoStatusQueryHandler(IUnitOfWork unitOfWork, ILogger<GetTCCInfoStatusQueryHandler> logger)
    : IQueryHandler<GetTCCInfoStatusQuery, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(GetTCCInfoStatusQuery request, CancellationToken cancellationToken)
    {
        // Whitespace-only references count as blank, so "   " is rejected here instead of being
        // sent to the query.
        if (string.IsNullOrWhiteSpace(request.TaxPayerRefNo))
        {
            return Errors.Common.Validation("TCC.TaxPayerRefNo", "Taxpayer reference number is required.");
        }

        try
        {
            // PeriodID names the fiscal period the clearance covers; without a year the latest application answers.
            var periods = unitOfWork.Set<FiscalPeriod>();
            // The year filter is a subquery on FiscalPeriod, so it runs in the database; with no
            // TaxYear that half of the condition is true for every row. Sorting by ApplicationDate
            // and then Id always yields a single row, even when two applications share a date:
            // with equal dates, Id 7 is chosen over Id 5.
            var application = await unitOfWork.Set<DATccApplication>().AsNoTracking()
                .Where(x => x.PayerReferenceNo == request.TaxPayerRefNo
                    && (request.TaxYear == null || periods.Any(p => p.Id == x.PeriodID && p.Year == request.TaxYear)))
                .OrderByDescending(x => x.ApplicationDate).ThenByDescending(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken);
            if (application is null)
            {
                return Errors.Common.NotFound("TCC.NotFound", $"No tax clearance application found for {request.TaxPayerRefNo}.");
            }

            // StatusId is 1 only for an approved application and 0 otherwise, and Message follows
            // the same split.
            return new MessageClass
            {
                StatusId = application.IsApproved ? 1 : 0,
                Message = application.IsApproved ? "Tax clearance approved." : "Tax clearance pending approval.",
                Data = new { application.ApplicationNo, application.IsApproved, application.ApplicationDate, application.Comment, application.PeriodID }
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the tax clearance status of {TaxPayerRefNo}", request.TaxPayerRefNo);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
