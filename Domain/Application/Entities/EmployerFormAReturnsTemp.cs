/*
 * Carries a Form A return row in reduced form on BaseModel: names, identifiers, the WorkedOn flag,
 * income parts and the pension, NHF and NHIS reliefs. Unlike EmployerFormAReturns it has no dates,
 * year, agent, file or deletion fields.
 */
using Domain.Application.Entities.BaseModels;
using Domain.Application.Entities.Merchants;

namespace Domain.Application.Entities;

public class EmployerFormAReturnsTemp : BaseModel
{
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string ClassOfEmployee { get; set; }
    public bool? WorkedOn { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public decimal? TotalIncome { get; set; }
    public decimal? PensionRelief { get; set; }
    public decimal? NHFRelief { get; set; }
    public decimal? NHISRelief { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HousingAllowance { get; set; }
    public decimal? TransportAllowance { get; set; }
    public decimal? OtherAllowances { get; set; }
}
