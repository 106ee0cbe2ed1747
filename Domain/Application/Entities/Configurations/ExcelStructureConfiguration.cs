/*
 * Maps ExcelStructure to SelfService.ExcelStructure, keyed by Row_ID, and marks Row_ID required so
 * the key column is non-nullable.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
internal sealed class ExcelStructureConfiguration : IEntityTypeConfiguration<ExcelStructure>
{
    public void Configure(EntityTypeBuilder<ExcelStructure> builder)
    {
        builder.ToTable("ExcelStructure", "SelfService");
        builder.HasKey(p => p.Row_ID);
        builder.Property(u => u.Row_ID).IsRequired();
    }
}
