/*
 * A Form A return summary row: agent, year as text, total income, display strings for the creation
 * date and monthly totals, and the staff count.
 */
namespace Application.Models;

public class EmployerFormAReturnsDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public string Year { get; set; }
    public string CreatedOnFormated { get; set; }
    public decimal? TotalIncome { get; set; }
    public string TotalFormAMonthIncomeFormated { get; set; }
    public string TotalFormAMonthTaxComputedFormated { get; set; }
    public long StaffCount { get; set; }
}
