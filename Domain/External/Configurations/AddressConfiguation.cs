/*
 * Maps the Address entity for EF Core to the Address table in the Registration schema, with
 * AddressID as its primary key.
 */
using Domain.External.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.External.Configurations
{
    public class AddressConfiguation : IEntityTypeConfiguration<Address>
    {
        public void Configure(EntityTypeBuilder<Address> builder)
        {
            builder
             .ToTable("Address", "Registration");

            builder.HasKey(a => a.AddressID);
                
        }
        
    }
}
