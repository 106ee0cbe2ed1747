/*
 * Maps EmployerSupportDoc to its SelfService table with Id as primary key, stored in the
 * SupportDocId column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class EmployerSupportDocConfiguration : IEntityTypeConfiguration<EmployerSupportDoc>
{
    public void Configure(EntityTypeBuilder<EmployerSupportDoc> builder)
    {
        builder.ToTable("EmployerSupportDoc", "SelfService");
        builder.HasKey(e => e.Id);
        // No audit timestamps, UpdatedBy or MerchantCode are kept for this table; CreatedBy is not
        // ignored and still maps.
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.CreatedAt);
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Property(u => u.Id).HasColumnName("SupportDocId");
    }
}
