/*
 * Maps Taxpayer for EF Core to the Taxpayer table in the External schema, using
 * TaxPayerReferenceNumber as the primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Domain.External.Entities;

namespace Domain.External.Configurations;

public class TaxpayerConfiguration : IEntityTypeConfiguration<Taxpayer>
{
    public void Configure(EntityTypeBuilder<Taxpayer> builder)
    {
        builder
        .ToTable("Taxpayer", "External");

        builder.HasKey(e => e.TaxPayerReferenceNumber);

        
    }
}
