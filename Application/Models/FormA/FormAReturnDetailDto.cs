/*
 * One Form A return with its totals and lines. Lines starts as an empty list, so it is never null
 * unless replaced.
 */
namespace Application.Models.FormA;

public class FormAReturnDetailDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public string Year { get; set; }
    public decimal? TotalIncome { get; set; }
    public decimal? TotalTaxPayable { get; set; }
    public List<Domain.Application.Entities.EmployerFormAReturns> Lines { get; set; } = new();
}
