/*
 * A supporting document for an agent and year, stored by path and file name, and linked by
 * optional id to an annual or a monthly return.
 */
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerSupportDoc : Entity<long>
{
    public string TaxAgentUtin { get; set; }
    public int? TaxYear { get; set; }
    public int? ReturnType { get; set; }
    public string DocumentName { get; set; }
    public string FilePath { get; set; }
    public string FileName { get; set; }
    public long? EmployerReturnsId { get; set; }
    public long? EmployerMonthlyReturnsId { get; set; }
    public bool? IsDeleted { get; set; }
}
