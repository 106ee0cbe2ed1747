/*
 * Maps EmployerMonthlyReturns to its SelfService table with EmployerMonthlyReturnsId as the
 * primary key, and excludes several members from the table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;

public class EmployerMonthlyReturnsConfiguration : IEntityTypeConfiguration<EmployerMonthlyReturns>
{
    public void Configure(EntityTypeBuilder<EmployerMonthlyReturns> builder)
    {
        builder.ToTable("EmployerMonthlyReturns", "SelfService");
        builder.HasKey(e => e.EmployerMonthlyReturnsId);

        // Ignored members get no column: Id, MerchantCode and the update and creation audit values
        // are never loaded or saved, while CreatedBy still maps.
        builder.Ignore(e => e.UpdatedBy);
        builder.Ignore(e => e.MerchantCode);
        builder.Ignore(e => e.Id);
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.UpdatedAt);
        builder.Ignore(e => e.CreatedAt);

    }
}
