/*
 * Maps Merchant to SelfService.Merchant, keyed by a database-generated MerchantId, with column
 * defaults, required flags and string lengths that shape both migrations and inserts.
 */
using Domain.Application.Entities.Merchants;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
internal sealed class MerchantConfiguration : IEntityTypeConfiguration<Merchant>
{
    public void Configure(EntityTypeBuilder<Merchant> builder)
    {
        builder.ToTable("Merchant", "SelfService");
        builder.HasKey(p => p.MerchantId);
        // ValueGeneratedOnAdd leaves MerchantId to the database on insert, and EF Core reads the
        // generated value back after saving.
        builder.Property(u => u.MerchantId).IsRequired().ValueGeneratedOnAdd();
        // When CreatedAt still holds its CLR default on insert, EF Core omits it and SQL Server
        // fills the current server time.
        builder.Property(e => e.CreatedAt).HasDefaultValueSql("(getdate())");

        // Same rule as above: if IsActive or IsDeleted holds its CLR default on insert, the column
        // defaults true and false apply.
        builder.Property(e => e.IsActive).HasDefaultValue(true);
        builder.Property(e => e.IsDeleted).HasDefaultValue(false);
        // Listing StateId with no facets only includes it with conventional mapping.
        builder.Property(e => e.StateId);
        // Createdby must be non-null, up to 100 characters, and falls back to System Admin when
        // left at its default on insert.
        builder.Property(e => e.Createdby)
           .IsRequired()
           .HasDefaultValue("System Admin")
           .HasMaxLength(100);
        builder.Property(e => e.InstitutionCode).IsRequired();
        // MerchantCode and MerchantName are required, limited to 50 and 250 characters.
        builder.Property(e => e.MerchantCode)
           .IsRequired()
           .HasMaxLength(50);
        builder.Property(e => e.MerchantImage)
           .HasMaxLength(250);
        builder.Property(e => e.MerchantName)
           .IsRequired()
           .HasMaxLength(250);
        // The remaining display, contact and address strings are optional and only length-limited.
        builder.Property(e => e.BackGroundColour)
           .HasMaxLength(200);
        builder.Property(e => e.ButtonCssClass)
           .HasMaxLength(200);
        builder.Property(e => e.MerchantWebsite)
           .HasMaxLength(100);
        builder.Property(e => e.PhoneNumber)
           .HasMaxLength(40);
        builder.Property(e => e.StateAddress)
           .HasMaxLength(500);
        builder.Property(e => e.StateAddress2)
           .HasMaxLength(500);
        builder.Property(e => e.StateCode)
           .HasMaxLength(500);
        builder.Property(e => e.StateEmail)
           .HasMaxLength(100);
        builder.Property(e => e.StateFooter)
           .HasMaxLength(250);
        builder.Property(e => e.StateFullName)
           .HasMaxLength(500);
        builder.Property(e => e.StateLoginImg)
           .HasMaxLength(500);
        builder.Property(e => e.StateLogo)
           .HasMaxLength(500);
        builder.Property(e => e.StatePhone)
           .HasMaxLength(100);
        builder.Property(e => e.StatePhone1)
        .HasMaxLength(100);
        builder.Property(e => e.StateUrlName)
           .HasMaxLength(250);
        builder.Property(e => e.StateWebSite)
           .HasMaxLength(250);
        builder.Property(e => e.TitleCssClass)
           .HasMaxLength(200);
        // Urlcode is stored in the URLCode column, up to 50 characters.
        builder.Property(e => e.Urlcode)
            .HasColumnName("URLCode")
            .HasMaxLength(50);
    }
}
