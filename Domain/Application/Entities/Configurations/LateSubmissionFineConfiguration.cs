/*
 * Maps LateSubmissionFine to its SelfService table with Id as key and keeps no audit or merchant
 * columns.
 */
using Domain.Application.Entities.LateSubmissionFines;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class LateSubmissionFineConfiguration : IEntityTypeConfiguration<LateSubmissionFine>
{
    public void Configure(EntityTypeBuilder<LateSubmissionFine> builder)
    {
        builder.ToTable("LateSubmissionFine", "SelfService");
        builder.HasKey(x => x.Id);
        // Names the key column Id explicitly, the same name EF Core would choose by convention.
        builder.Property(u => u.Id).HasColumnName("Id");
        // All five audit and merchant members are excluded, so none of them is loaded or saved for
        // a fine.
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Ignore(e => e.CreatedBy);
        builder.Ignore(e => e.CreatedAt);
    }
}
