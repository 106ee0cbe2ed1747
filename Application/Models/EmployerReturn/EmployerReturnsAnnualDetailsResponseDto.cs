/*
 * Carries the annual returns detail view: the returns and support documents as queries, and the
 * annual and monthly amounts held as text. It also holds the monthly return row shape.
 */
using Domain.Application.Entities;

namespace Application.Models.EmployerReturn;

public class EmployerReturnsAnnualDetailsResponseDto
{
    /// <summary>
    /// These IQueryable properties run only when enumerated, so the data context behind them must
    /// still be open at that point.
    /// </summary>
    public IQueryable<EmployerReturns> AnnualReturnList { get; set; }
    public IQueryable<EmployerSupportDoc> EmployerSupportDocList { get; set; }
    public string AnnualAmount { get; set; }
    public int? MonthlyCount { get; set; }
    public string MonthlyAmount { get; set; }
}

public class EmployerMonthlyReturnsDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    public int? PeriodId { get; set; }
    public int? PeriodValueCount { get; set; }
    public decimal? TotalAmount { get; set; }
    public string TotalAmountFormated { get; set; }
    public long? Id { get; set; }
    public int? MonthId { get; set; }
    public string MonthName { get; set; }
    public decimal? TotalIncome { get; set; }
    public long? StaffCount { get; set; }
    public DateTime? CreatedOn { get; set; }
}
