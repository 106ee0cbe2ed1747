/*
 * Maps Months to the SelfService table of the same name with MonthId as primary key and no audit
 * columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class MonthsConfiguration : IEntityTypeConfiguration<Months>
{
    public void Configure(EntityTypeBuilder<Months> builder)
    {
        builder.ToTable("Months", "SelfService");
        builder.HasKey(e => e.MonthId);
        // All audit and merchant members are left out, so a month row holds only its own data.
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Ignore(e => e.CreatedBy);
        builder.Ignore(e => e.CreatedAt);
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.UpdatedAt);
        
        // Id is ignored because MonthId is the key.
        builder.Ignore(e => e.Id);

    }
}
