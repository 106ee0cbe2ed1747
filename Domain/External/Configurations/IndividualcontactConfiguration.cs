/*
 * Maps Individualcontact for EF Core to the IndividualContact table in the Registration schema,
 * using AddressID as the key, so the context tracks one instance per AddressID.
 */
using Domain.External.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.External.Configurations
{
    public class IndividualcontactConfiguration : IEntityTypeConfiguration<Individualcontact>
    {
        public void Configure(EntityTypeBuilder<Individualcontact> builder)
        {
            builder
                .ToTable("IndividualContact", "Registration");

            builder.HasKey(e => e.AddressID);

            
        }
    }
}
