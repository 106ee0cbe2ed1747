/*
 * A stored URL row with an int key.
 */
using SharedKernel;

namespace Domain.Application.Entities.StaticTables;

public class StateUrl : Entity<int>
{
    public string Url { get; set; }
}
