/*
 * Lists the withholding-tax returns of one agent and month as one summary line per upload. The
 * agent's PayerUtin selects the returns, and the optional filters narrow them inside the database
 * query. WithholdingResponsesAsync then loads the rows and groups them in memory.
 */
using Application.Abstractions.EntityRepositories.Returns;
using Application.Models.Withholding;
using Domain.Application.Entities;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Repositories;

public sealed class WithholdingReturnRepository(ApplicationDbContext context)
    : GenericRepository<WithholdingReturn>(context), IWithholdingReturnRepository
{
    public async Task<List<WithholdingResponse>> WithholdingReturnListAsync(bool isFinancial, Guid taxAgentId, int monthId, bool? filterByFileUploaded = null, bool? filterByTaxRelief = null)
    {
        // Users are keyed by strings, so the Guid is converted before the lookup.
        var agent = await Context.Users.FindAsync(taxAgentId.ToString());
        var returns = Get(x => x.TaxAgentUtin == agent.PayerUtin && x.MonthId == monthId && x.IsFinancial == isFinancial);
        if (filterByFileUploaded is not null)
        {
            // true keeps uploads that have a return file, false those without one.
            returns = returns.Where(x => (x.ReturnFilePath != null) == filterByFileUploaded);
        }

        // Tax relief: the beneficiary was paid without any tax withheld.
        if (filterByTaxRelief is not null)
        {
            returns = returns.Where(x => (x.WhtAmount == 0) == filterByTaxRelief);
        }

        return await WithholdingResponsesAsync(returns);
    }

    // One line per upload: the rows filed under one reference number, with their count and withheld total.
    public async Task<List<WithholdingResponse>> WithholdingResponsesAsync(IQueryable<WithholdingReturn> returns, CancellationToken cancellationToken = default)
    {
        // Rows flagged as deleted are left out, and the grouping below runs in memory after this
        // load.
        var rows = await returns.Where(x => x.IsDeleted != true).ToListAsync(cancellationToken);
        // Month names come from a single dictionary load; a return with no MonthId looks up key 0.
        var months = await Context.Set<Months>().ToDictionaryAsync(m => m.MonthId, m => m.MonthName, cancellationToken);
        // Header fields come from the group's first row. Three rows with WhtAmount 100, null and
        // 50 give StaffCount 3 and TotalWhtAmount 150, and the newest upload is listed first.
        return rows.GroupBy(x => x.WhtTransReferenceNumber)
            .Select(g => new WithholdingResponse
            {
                WhtTransReferenceNumber = g.Key,
                TaxAgentUtin = g.First().TaxAgentUtin,
                TaxAgentName = g.First().TaxAgentName,
                TaxYear = g.First().TaxYear,
                MonthName = months.GetValueOrDefault(g.First().MonthId ?? 0),
                StaffCount = g.Count(),
                TotalWhtAmount = g.Sum(x => x.WhtAmount ?? 0),
                CreatedOn = g.Min(x => x.CreatedAt)
            })
            .OrderByDescending(x => x.CreatedOn)
            .ToList();
    }
}
