/*
 * Maps Telephone for EF Core to the Telephone table in the Setting schema and keys it by
 * TaxPayerReferenceNumber, so the model allows one telephone per reference number.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Domain.External.Entities;

namespace Domain.External.Configurations;

public class TelephoneConfiguration : IEntityTypeConfiguration<Telephone>
{
    public void Configure(EntityTypeBuilder<Telephone> builder)
    {
        
        builder
            .ToTable("Telephone", "Setting");

        builder.HasKey(e => e.TaxPayerReferenceNumber);

        
    }
}
