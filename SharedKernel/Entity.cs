/*
 * Base for entities with a typed Id and audit fields; CreatedAt defaults to the UTC time at which
 * the object is built.
 */
namespace SharedKernel;

public abstract class Entity<T>
{
    public T Id { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string UpdatedBy { get; set; }
    public string MerchantCode { get; set; }
}
