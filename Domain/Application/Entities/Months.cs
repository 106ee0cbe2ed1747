/*
 * A calendar month row, seeded with MonthId 1 to 12 and English names.
 */
using SharedKernel;

namespace Domain.Application.Entities;

public class Months : Entity<int>
{
    public int MonthId { get; set; }
    public string MonthName { get; set; }
}
