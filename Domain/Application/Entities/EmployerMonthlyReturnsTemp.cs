/*
 * Carries a monthly return row in reduced form on BaseModel: class of employee, names,
 * identifiers, designation, location, subsidiary, and income, deduction and tax-deducted amounts,
 * with no period, merchant or status fields.
 */
using Domain.Application.Entities.BaseModels;
using Domain.Application.Entities.Merchants;

namespace Domain.Application.Entities;

public class EmployerMonthlyReturnsTemp : BaseModel
{
    public string ClassOfEmployee { get; set; }
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public string Designation { get; set; }
    public string StaffLocation { get; set; }
    public string SubsidiaryCompany { get; set; }
    public decimal? TotalDeductions { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TotalMonthIncome { get; set; }
}
