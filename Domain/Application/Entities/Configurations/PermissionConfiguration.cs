using Domain.Application.Entities.Permissions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
internal sealed class PermissionConfiguration : IEntityTypeConfiguration<Permission>
{
    public void Configure(EntityTypeBuilder<Permission> builder)
    {
        // Each permission belongs to one Identity role and one institution and can have a parent
        // permission code.
        builder.ToTable("Permission", "SelfService");

        builder.HasKey(p => p.PermissionId);



        // Property configurations
        builder.Property(p => p.PermissionId)
            .IsRequired()
            .ValueGeneratedNever();

        // "System Admin" is stored when CreatedBy is not supplied; supplied values are limited to
        // 250 characters.
        builder.Property(p => p.CreatedBy)
            .IsRequired()
            .HasMaxLength(250)
            .HasDefaultValue("System Admin");

        builder.Property(p => p.CreatedAt)
            .IsRequired()
            .HasDefaultValueSql("(getdate())"); // Mapping SQL DEFAULT (getdate()) for SQL Server

        builder.Property(p => p.ImgClass)
            .HasMaxLength(450);

        builder.Property(p => p.InstitutionCode)
            .IsRequired()
            .HasMaxLength(10);

        // The store defaults true for IsActive and false for IsMainTaxAgent and
        // IsFinancialInstitution apply only when EF Core treats the value as unset on insert.
        builder.Property(p => p.IsActive)
            .HasDefaultValue(true);

        builder.Property(p => p.IsMainTaxAgent)
            .HasDefaultValue(false);

        builder.Property(p => p.IsFinancialInstitution)
            .HasDefaultValue(false);

        builder.Property(p => p.MenuFileName)
            .HasMaxLength(450);

        // ParentPermissionCode is required, so top-level permissions still need a value here; it
        // is plain text, not a foreign key.
        builder.Property(p => p.ParentPermissionCode)
            .IsRequired()
            .HasMaxLength(50);

        // Codes are limited to 50 characters, and the unique index below rejects a duplicate
        // PermissionCode on save.
        builder.Property(p => p.PermissionCode)
            .IsRequired()
            .HasMaxLength(50);

        builder.Property(p => p.PermissionName)
            .IsRequired()
            .HasMaxLength(200);

        builder.Property(p => p.PermissionUrl)
            .HasMaxLength(150);

        builder.Property(p => p.RoleId)
            .IsRequired()
            .HasMaxLength(450); // To match NVARCHAR(450) of IdentityRole.Id

        builder.Property(p => p.SectionImgClass)
            .HasMaxLength(400);

        builder.Property(p => p.SectionName)
            .HasMaxLength(200);

        // Indexes
        builder.HasIndex(p => p.PermissionCode)
            .IsUnique()
            .HasDatabaseName("IX_Permissions_PermissionCode"); // Ensuring consistent index naming

        // The non-unique indexes speed lookups by role, institution and parent code.
        builder.HasIndex(p => p.RoleId)
            .HasDatabaseName("IX_Permissions_RoleId"); // Ensuring consistent index naming

        builder.HasIndex(p => p.InstitutionCode)
            .HasDatabaseName("IX_Permissions_InstitutionCode"); // Ensuring consistent index naming

        builder.HasIndex(p => p.ParentPermissionCode)
            .HasDatabaseName("IX_Permissions_ParentPermissionCode"); // Ensuring consistent index naming


        // Relationships
        builder.HasOne(p => p.Role) // This navigates to IdentityRole object based on RoleId FK
              .WithMany() // IdentityRole doesn't have a direct collection of Permissions
              .HasForeignKey(p => p.RoleId)
              .OnDelete(DeleteBehavior.Restrict); // A role cannot be deleted while permissions reference it

        // The FK is on UserPermission.
        builder.HasMany(p => p.UserPermissions)
            .WithOne(up => up.Permission) // Explicitly define the navigation property on UserPermission side
            .HasForeignKey(up => up.PermissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
