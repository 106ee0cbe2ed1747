/*
 * Holds an employer annual return row in a shorter form on BaseModel rather than Entity<long>:
 * names, identifiers, income parts, tax amounts, pension and NHF. Unlike EmployerAnnualReturns it
 * has no year, agent, batch or status fields.
 */
using Domain.Application.Entities.BaseModels;
using Domain.Application.Entities.Merchants;

namespace Domain.Application.Entities;

public class EmployerAnnualReturnsTemp:BaseModel
{
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public string Months { get; set; }
    public string ClassOfEmployee { get; set; }
    public decimal? TotalIncome { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HousingAllowance { get; set; }
    public decimal? TransportAllowance { get; set; }
    public decimal? OtherAllowances { get; set; }    
    public decimal? TaxDeducted { get; set; }
    public decimal? TaxRemitted { get; set; }
    public decimal? PensionContribution { get; set; }
    public decimal? NHF { get; set; }    
    public string JRBTin { get; set; }
}
