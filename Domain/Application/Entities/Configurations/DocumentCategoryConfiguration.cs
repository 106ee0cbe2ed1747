/*
 * Maps DocumentCategory to the DocumentCategory table in the SelfService schema for Entity
 * Framework Core. It leaves the audit and merchant properties unmapped, so the table needs no
 * columns for them, and keeps Id on a column of the same name.
 */
using Domain.Application.Entities.DocumentCategories;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations
{
    public class DocumentCategoryConfiguration : IEntityTypeConfiguration<DocumentCategory>
    {
        public void Configure(EntityTypeBuilder<DocumentCategory> builder)
        {
            builder.ToTable("DocumentCategory", "SelfService");
            builder.Ignore(e => e.UpdatedBy);
            builder.Ignore(e => e.MerchantCode);
            builder.Ignore(e => e.UpdatedAt);
            builder.Ignore(e => e.CreatedBy);
            builder.Ignore(e => e.CreatedAt);
            builder.Property(u => u.Id)
                .HasColumnName("Id");
        }
    }
}
