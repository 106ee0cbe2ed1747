/*
 * Maps EmployerReturns to its SelfService table, keyed by Id, renaming two columns and dropping
 * update and merchant members.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;

public class EmployerReturnsConfiguration : IEntityTypeConfiguration<EmployerReturns>
{
    public void Configure(EntityTypeBuilder<EmployerReturns> builder)
    {
        builder.ToTable("EmployerReturns", "SelfService");
        builder.HasKey(e => e.Id);

        // Caps PaymentCode at 50 characters, which sets the column size for migrations.
        builder.Property(e => e.PaymentCode).HasMaxLength(50);
        // Id and CreatedAt keep their property names in code but are stored in the
        // EmployerReturnsId and CreatedOn columns.
        builder.Property(u => u.Id).HasColumnName("EmployerReturnsId");
        builder.Property(u => u.CreatedAt).HasColumnName("CreatedOn");
        // These three members have no column, so values set on them are never saved.
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
    }
}
