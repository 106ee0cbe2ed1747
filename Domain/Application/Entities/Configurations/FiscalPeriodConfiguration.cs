/*
 * Maps FiscalPeriod to its SelfService table, keyed by Id, renaming two columns and excluding four
 * audit and merchant members.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class FiscalPeriodConfiguration : IEntityTypeConfiguration<FiscalPeriod>
{
    public void Configure(EntityTypeBuilder<FiscalPeriod> builder)
    {
        builder.ToTable("FiscalPeriod", "SelfService");
        builder.HasKey(e => e.Id);
        // Only CreatedAt survives from the audit members; the rest have no column and are never
        // persisted.
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.CreatedBy);
        // CreatedAt is read from and written to CreatedOn, and Id to FiscalPeriodId.
        builder.Property(u => u.CreatedAt).HasColumnName("CreatedOn");
        builder.Property(u => u.Id).HasColumnName("FiscalPeriodId");



    }
}
