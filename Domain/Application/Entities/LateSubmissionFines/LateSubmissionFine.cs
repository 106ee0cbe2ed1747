/*
 * The final submission date set for a year, with a flag marking the active entry.
 */
using SharedKernel;

namespace Domain.Application.Entities.LateSubmissionFines;

public class LateSubmissionFine : Entity<int>
{
    public int Year { get; set; }
    public DateTime? FinalSubmissionDate { get; set; }
    public bool IsActive { get; set; }
}
