/*
 * Configures the Entity Framework Core mappings for the employer returns and employer data form
 * entities, each on its own table in the SelfService schema. Where an entity carries Id and
 * CreatedAt, the mapping moves them to a table-specific key column and to CreatedOn. It also
 * ignores the audit or merchant properties that the table lacks. The temp and monthly detail
 * mappings set only the table, the key and one length limit, and leave every other property to
 * convention.
 */
using Domain.Application.Entities.Employer;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations
{
    public class EmployerAnnualReturnsConfiguration : IEntityTypeConfiguration<EmployerAnnualReturns>
    {
        public void Configure(EntityTypeBuilder<EmployerAnnualReturns> builder)
        {
            builder.ToTable("EmployerAnnualReturns", "SelfService");
            // The key is Id, whose column is renamed below to EmployeeAnnualReturnsId.
            builder.HasKey(e => e.Id);
            builder.Ignore(e => e.UpdatedAt);
            builder.Ignore(e => e.UpdatedBy);
            builder.Ignore(e => e.MerchantCode);

            builder.Property(e => e.Surname).HasMaxLength(100);
            builder.Property(e => e.Othernames).HasMaxLength(500);
            builder.Property(e => e.StaffId).HasMaxLength(100);
            builder.Property(e => e.TaxAgentUtin).HasMaxLength(100);
            builder.Property(e => e.Months).HasMaxLength(50);
            // TaxYear and UploadMode are capped at 50 characters and marked required, so they
            // become non-nullable columns.
            builder.Property(e => e.TaxYear).HasMaxLength(50).IsRequired();
            builder.Property(e => e.UploadMode).HasMaxLength(50).IsRequired();
            builder.Property(e => e.UploadMode).HasMaxLength(50).IsRequired();
            // ReturnType is required but has no length limit, which leaves its column type to
            // convention.
            builder.Property(e => e.ReturnType).IsRequired();
            builder.Property(u => u.Id)
                         .HasColumnName("EmployeeAnnualReturnsId");

            builder.Property(u => u.CreatedAt)
                            .HasColumnName("CreatedOn");

        }
    }


    /// <summary>
    /// This mapping keeps UpdatedAt, stored in ModifiedOn, and ignores only UpdatedBy and
    /// MerchantCode, so CreatedBy maps under its own name.
    /// </summary>
    public class EmployerDataFormConfiguration : IEntityTypeConfiguration<EmployerDataForm>
    {
        public void Configure(EntityTypeBuilder<EmployerDataForm> builder)
        {
            builder.ToTable("EmployerDataForm", "SelfService");
            builder.HasKey(e => e.Id);
            builder.Property(e => e.OrganizationName).HasMaxLength(100);
            builder.Property(e => e.OrganizationUtin).HasMaxLength(100);
            builder.Property(e => e.OrganizationAddress).HasMaxLength(200);
            builder.Property(e => e.EmailAddress).HasMaxLength(100);
            builder.Property(e => e.BusinessTelephone).HasMaxLength(20);
            builder.Property(e => e.NatureOfBusiness).HasMaxLength(100);
            builder.Property(e => e.ContactPersonName).HasMaxLength(100);
            builder.Property(e => e.ContactPersonPhone).HasMaxLength(20);
            builder.Property(e => e.CEOName).HasMaxLength(100);
            // At 500 characters, TaxConsultantInfo is the longest field on the form.
            builder.Property(e => e.TaxConsultantInfo).HasMaxLength(500);
            builder.Property(e => e.PAYERegistrationNo).HasMaxLength(50);
            builder.Property(e => e.CACRegistrationNo).HasMaxLength(50);
            builder.Ignore(e => e.UpdatedBy);
            builder.Ignore(e => e.MerchantCode);
            builder.Property(u => u.Id)
                        .HasColumnName("EmployerDataFormId");

            builder.Property(u => u.CreatedAt)
                            .HasColumnName("CreatedOn");
            builder.Property(u => u.UpdatedAt)
                            .HasColumnName("ModifiedOn");

        }
    }
    /// <summary>
    /// Keyed by its own EmployerDataFormDirectorsId rather than Id, with CreatedBy and ModifiedBy
    /// as 50-character columns. No relationship to EmployerDataForm is configured here, so any link
    /// follows EF conventions.
    /// </summary>
    public class EmployerDataFormDirectorsConfiguration : IEntityTypeConfiguration<EmployerDataFormDirectors>
    {
        public void Configure(EntityTypeBuilder<EmployerDataFormDirectors> builder)
        {
            builder.ToTable("EmployerDataFormDirectors", "SelfService");
            builder.HasKey(e => e.EmployerDataFormDirectorsId);
            builder.Property(e => e.DirectorName).HasMaxLength(100);
            builder.Property(e => e.CreatedBy).HasMaxLength(50);
            builder.Property(e => e.ModifiedBy).HasMaxLength(50);
        }
    }

    /// <summary>
    /// CreatedBy stays mapped while UpdatedBy and UpdatedAt are ignored, so changes to a saved row
    /// store no modification audit values.
    /// </summary>
    public class EmployerFormAReturnsConfiguration : IEntityTypeConfiguration<EmployerFormAReturns>
    {
        public void Configure(EntityTypeBuilder<EmployerFormAReturns> builder)
        {
            builder.ToTable("EmployerFormAReturns", "SelfService");
            builder.HasKey(e => e.Id);
            builder.Property(a => a.ClassOfEmployee).HasMaxLength(50);
            builder.Ignore(e => e.UpdatedBy);
            builder.Ignore(e => e.MerchantCode);

            builder.Property(u => u.Id)
                         .HasColumnName("EmployerFormAReturnsId");

            builder.Property(u => u.CreatedAt)
                            .HasColumnName("CreatedOn");

            builder.Ignore(u => u.UpdatedAt);
        }
    }


    /// <summary>
    /// The temp table allows ClassOfEmployee up to 100 characters, double the 50 in
    /// EmployerFormAReturns. It ignores nothing, so each property of the entity that EF maps needs
    /// a matching column.
    /// </summary>
    public class EmployerFormAReturnsTempConfiguration : IEntityTypeConfiguration<EmployerFormAReturnsTemp>
    {
        public void Configure(EntityTypeBuilder<EmployerFormAReturnsTemp> builder)
        {
            builder.ToTable("EmployerFormAReturnsTemp", "SelfService");
            builder.HasKey(e => e.Id);
            builder.Property(e => e.ClassOfEmployee).HasMaxLength(100);
        }
    }
    /// <summary>
    /// Same shape as the Form A temp mapping, but ClassOfEmployee is capped at 50 characters.
    /// </summary>
    public class EmployerAnnualReturnsTempConfiguration : IEntityTypeConfiguration<EmployerAnnualReturnsTemp>
    {
        public void Configure(EntityTypeBuilder<EmployerAnnualReturnsTemp> builder)
        {
            builder.ToTable("EmployerAnnualReturnsTemp", "SelfService");
            builder.HasKey(e => e.Id);
            builder.Property(e => e.ClassOfEmployee).HasMaxLength(50);
        }
    }
    /// <summary>
    /// Keyed by MonthlyReturnsId rather than Id; as in the temp tables, ClassOfEmployee is the only
    /// length-limited property.
    /// </summary>
    public class EmployerMonthlyReturnDetailsConfigutarion : IEntityTypeConfiguration<EmployerMonthlyReturnDetails>
    {
        public void Configure(EntityTypeBuilder<EmployerMonthlyReturnDetails> builder)
        {
            builder.ToTable("EmployerMonthlyReturnDetails", "SelfService");
            builder.HasKey(e => e.MonthlyReturnsId);
            builder.Property(e => e.ClassOfEmployee).HasMaxLength(100);
        }
    }
}
