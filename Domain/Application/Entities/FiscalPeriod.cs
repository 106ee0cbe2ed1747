/*
 * A named period of a year for a transaction type, with optional start and end dates and an active
 * flag.
 */
using SharedKernel;

namespace Domain.Application.Entities;

public class FiscalPeriod : Entity<int>
{
    public string PeriodName { get; set; }
    public int? Year { get; set; }
    public string TransType { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public bool IsActive { get; set; }
}
