/*
 * Shared base for long-keyed entities with a batch id, agent UTIN and optional tax year.
 */
using SharedKernel;

namespace Domain.Application.Entities.BaseModels;

public abstract class BaseModel : Entity<long>
{
    public string BatchId { get; set; }
    public string TaxAgentUtin { get; set; }
    public int? TaxYear { get; set; }
}
