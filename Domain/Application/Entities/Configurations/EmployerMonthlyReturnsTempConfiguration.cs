/*
 * Maps EmployerMonthlyReturnsTemp to the SelfService table of the same name with Id as primary
 * key; other properties follow EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
public class EmployerMonthlyReturnsTempConfiguration : IEntityTypeConfiguration<EmployerMonthlyReturnsTemp>
{
    public void Configure(EntityTypeBuilder<EmployerMonthlyReturnsTemp> builder)
    {
        builder.ToTable("EmployerMonthlyReturnsTemp", "SelfService");
        builder.HasKey(e => e.Id);

    }
}
