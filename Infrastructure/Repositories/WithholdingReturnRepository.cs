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
        var agent = await Context.Users.FindAsync(taxAgentId.ToString());
        var returns = Context.Set<WithholdingReturn>()
            .Where(x => x.TaxAgentUtin == agent.PayerUtin && x.MonthId == monthId && x.IsFinancial == isFinancial && x.IsDeleted != true);
        if (filterByFileUploaded is not null)
        {
            returns = returns.Where(x => (x.ReturnFilePath != null) == filterByFileUploaded);
        }

        if (filterByTaxRelief is not null)
        {
            returns = returns.Where(x => (x.WhtAmount == 0) == filterByTaxRelief);
        }

        var rows = await returns.ToListAsync();
        var monthName = (await Context.Set<Months>().FirstOrDefaultAsync(m => m.MonthId == monthId))?.MonthName;
        return rows.GroupBy(x => x.WhtTransReferenceNumber)
            .Select(g => new WithholdingResponse
            {
                WhtTransReferenceNumber = g.Key,
                TaxAgentUtin = g.First().TaxAgentUtin,
                TaxAgentName = g.First().TaxAgentName,
                TaxYear = g.First().TaxYear,
                MonthName = monthName,
                StaffCount = g.Count(),
                TotalWhtAmount = g.Sum(x => x.WhtAmount ?? 0),
                CreatedOn = g.Min(x => x.CreatedAt)
            })
            .ToList();
    }
}
