/*
 * Maps failed employee registrations to the EmployeeRegistrationFailedTransaction table in the
 * SelfService schema. It renames Id and CreatedAt to the table's own column names and drops the
 * update and merchant properties, so those are never loaded or saved.
 */
using Domain.Application.Entities.Employee;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations
{
    public class EmployeeRegistrationFailedTransactionConfiguration : IEntityTypeConfiguration<EmployeeRegistrationFailedTransaction>
    {
        public void Configure(EntityTypeBuilder<EmployeeRegistrationFailedTransaction> builder)
        {
            builder.ToTable("EmployeeRegistrationFailedTransaction", "SelfService");
            builder.HasKey(e => e.Id);
            builder.Ignore(e => e.UpdatedAt);
            builder.Ignore(e => e.UpdatedBy);
            builder.Ignore(e => e.MerchantCode);
            builder.Property(u => u.Id)
                         .HasColumnName("EmployeeRegistrationFailedTransactionId");

            // CreatedBy is not ignored and keeps its own name as a column; only the creation time
            // is renamed to CreatedOn.
            builder.Property(u => u.CreatedAt)
                            .HasColumnName("CreatedOn");

        }
    }
}
