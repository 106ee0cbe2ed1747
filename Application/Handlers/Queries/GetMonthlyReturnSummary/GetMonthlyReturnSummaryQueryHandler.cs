/*
 * Lists the undeleted monthly return summaries of one tax year, limited to one agent when
 * MonthlyReturnLookup.AgentUtin yields a UTIN. Each summary is projected in a single query. Its
 * return Id and agent name come from correlated subqueries that match the summary's ReferenceNo to
 * a return's BatchId, and they stay null when no return matches. After loading, each amount gets a
 * formatted copy. The list is then sorted by agent and month and wrapped as an in-memory
 * IQueryable. Exceptions are logged and returned as a database error.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetMonthlyReturnSummary;

internal sealed class GetMonthlyReturnSummaryQueryHandler(IUnitOfWork unitOfWork,
    IUserContext userContext, ILogger<GetMonthlyReturnSummaryQueryHandler> logger)
    : IQueryHandler<GetMonthlyReturnSummaryQuery, Response<IQueryable<EmployerMonthlyReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerMonthlyReturnsDto>>>> Handle(GetMonthlyReturnSummaryQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var taxYear = request.TaxYear ?? DateTime.Now.Year;
            // Without an agent (staff asking) every agent's summaries of the year are listed.
            var taxAgentUtin = MonthlyReturnLookup.AgentUtin(userContext, request.TaxAgentUtin);
            // returns is not run on its own here. It is used inside the projection, so EF Core
            // turns each of its uses into a subquery of the same SQL statement.
            var returns = unitOfWork.Set<EmployerMonthlyReturns>();
            // A summary's ReferenceNo is the batch id of the return it sums up.
            var summaries = await unitOfWork.Set<EmployerMonthlyReturnSummary>()
                .Where(x => x.TaxYear == taxYear && x.IsDeleted == false && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin))
                .Select(x => new EmployerMonthlyReturnsDto
                {
                    Id = returns.Where(r => r.BatchId == x.ReferenceNo).Select(r => (long?)r.EmployerMonthlyReturnsId).FirstOrDefault(),
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = returns.Where(r => r.BatchId == x.ReferenceNo).Select(r => r.TaxAgentName).FirstOrDefault(),
                    TaxYear = x.TaxYear,
                    PeriodId = x.PeriodId,
                    MonthId = x.MonthId,
                    MonthName = x.Month.MonthName,
                    TotalAmount = x.Amount,
                    StaffCount = x.StaffCount,
                    CreatedOn = x.CreatedOn
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            // Formatting runs in memory after the query. With the invariant "N" format, 1234567.8
            // becomes "1,234,567.80" and a null amount becomes "0.00".
            summaries.ForEach(x => x.TotalAmountFormated = (x.TotalAmount ?? 0).ToString("N", CultureInfo.InvariantCulture));

            // Sorting happens on the loaded list, and AsQueryable only wraps it, so any further
            // query operators a caller applies run in memory, not in the database.
            return new Response<IQueryable<EmployerMonthlyReturnsDto>>(summaries.OrderBy(x => x.TaxAgentUtin).ThenBy(x => x.MonthId).AsQueryable(), true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the monthly return summary of {TaxAgentUtin} for Tax Year: {TaxYear}", request.TaxAgentUtin, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
