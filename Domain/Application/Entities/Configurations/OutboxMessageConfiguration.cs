/*
 * Maps OutboxMessage to SelfService.OutboxMessages: the application assigns Id, Content and Error
 * take unbounded text, and CreatedAt and Status are indexed.
 */
using Domain.Application.Entities.Outbox;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Application.Entities.Configurations;
internal sealed class OutboxMessageConfiguration : IEntityTypeConfiguration<OutboxMessage>
{
    public void Configure(EntityTypeBuilder<OutboxMessage> builder)
    {
        builder.ToTable("OutboxMessages", "SelfService");

        builder.HasKey(o => o.Id);

        // The database never generates Id, so each message needs its key set before insert;
        // default values collide.
        builder.Property(o => o.Id)
            .ValueGeneratedNever();

        builder.Property(o => o.CreatedAt)
            .IsRequired();

        builder.Property(o => o.Type)
            .IsRequired()
            .HasMaxLength(500);

        // Content must be present and is nvarchar(max), so payload size has no column limit.
        builder.Property(o => o.Content)
            .IsRequired()
            .HasColumnType("nvarchar(max)");

        // Status values longer than 20 characters exceed the column size.
        builder.Property(o => o.Status)
            .IsRequired()
            .HasMaxLength(20);

        builder.Property(o => o.RetryCount)
            .IsRequired();

        // LastProcessedAtUtc and Error may be null, as for a message with no processing time or
        // error recorded.
        builder.Property(o => o.LastProcessedAtUtc)
            .IsRequired(false);

        builder.Property(o => o.Error)
            .IsRequired(false)
            .HasColumnType("nvarchar(max)");


        // Non-unique indexes on CreatedAt and Status for queries that filter or order by them.
        builder.HasIndex(o => o.CreatedAt);
        builder.HasIndex(o => o.Status);
    }
}
