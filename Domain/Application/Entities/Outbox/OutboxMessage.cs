/*
 * A queued message stored with its type, serialized content, status, retry count, last processing
 * time and error text.
 */
namespace Domain.Application.Entities.Outbox;

public sealed class OutboxMessage
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Type { get; set; }
    public string Content { get; set; }
    public string Status { get; set; }
    public int RetryCount { get; set; }
    public DateTime? LastProcessedAtUtc { get; set; }
    public string Error { get; set; }
}
