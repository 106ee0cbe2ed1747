/*
 * Maps StateUrl to its SelfService table with Id as key in the UrlID column, and stores no audit
 * or merchant data.
 */
using Domain.Application.Entities.StaticTables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class StateUrlConfiguration : IEntityTypeConfiguration<StateUrl>
{
    public void Configure(EntityTypeBuilder<StateUrl> builder)
    {
        builder.ToTable("StateUrl", "SelfService");
        builder.HasKey(x => x.Id);
        // The Id property reads and writes the UrlID column.
        builder.Property(u => u.Id).HasColumnName("UrlID");
        
        // All five audit and merchant members are excluded, so none is persisted.
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Ignore(e => e.CreatedBy);
        builder.Ignore(e => e.CreatedAt);
    }
}
