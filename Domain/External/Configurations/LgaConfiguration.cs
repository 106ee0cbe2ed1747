/*
 * Maps the Lga entity for EF Core to the Lga table in the Setting schema, keyed by LgaId.
 */
using Domain.External.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.External.Configurations
{
    public class LgaConfiguration : IEntityTypeConfiguration<Lga>
    {
        public void Configure(EntityTypeBuilder<Lga> builder)
        {
            builder.ToTable("Lga", "Setting");

            builder.HasKey(e => e.LgaId);
        }
    }
}
