/*
 * Maps EmployerMonthlyReturnSummary to the SelfService table of the same name, keyed by
 * MonthlyDeductionAccountId, so each account value identifies at most one row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class EmployerMonthlyReturnSummaryConfiguration : IEntityTypeConfiguration<EmployerMonthlyReturnSummary>
{
    public void Configure(EntityTypeBuilder<EmployerMonthlyReturnSummary> builder)
    {
        builder.ToTable("EmployerMonthlyReturnSummary", "SelfService");
        builder.HasKey(e => e.MonthlyDeductionAccountId);

    }
}
