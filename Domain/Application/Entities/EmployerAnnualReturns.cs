/*
 * Represents one staff member's line in an employer's annual return, keyed by a long through
 * Entity<long>. It carries income parts, reliefs and tax figures as nullable decimals, taxpayer
 * and agent identifiers, and flags for approval, authorization, transfer and deletion. No
 * validation attributes or navigation properties are declared, so MerchantId and EmployerReturnsId
 * are held as plain values.
 */
using System;
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerAnnualReturns : Entity<long>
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
    public decimal? PensionContribution { get; set; }
    public decimal? NHF { get; set; }
    public decimal? TransportAllowance { get; set; }
    public decimal? BenefitInKind { get; set; }
    public decimal? OtherAllowances { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TaxRemitted { get; set; }
    public decimal? TotalDeductions { get; set; }
    public decimal? Reliefs { get; set; }
    public decimal? TaxPayable { get; set; }
    public decimal? NetTax { get; set; }
    public decimal? HealthInsurance { get; set; }
    public decimal? LifeAssurance { get; set; }
    public decimal? OtherReliefs { get; set; }
    /// <summary>
    /// WorkedOn is the only non-nullable flag here, so a new instance starts as false rather than
    /// null.
    /// </summary>
    public bool WorkedOn { get; set; }
    public bool? WorkedOnFail { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentReferenceNumber { get; set; }
    public string TaxPayerReferenceNumber { get; set; }
    /// <summary>
    /// TaxYear is an int here, while EmployeeAnnualReturns stores it as a string.
    /// </summary>
    public int? TaxYear { get; set; }
    public int? PeriodId { get; set; }
    public string BatchId { get; set; }
    public int? MerchantId { get; set; }
    public long? EmployerReturnsId { get; set; }
    public bool? IsTransferedToTaxsmart { get; set; }
    public bool? IsAuthorizedToTaxsmart { get; set; }
    public bool? IsDeleted { get; set; }
    public bool? IsApproved { get; set; }
    public DateTime? AuthorizedOn { get; set; }
    public string AuthorizedBy { get; set; }
    public string UploadMode { get; set; }
    public int? ReturnType { get; set; }
    public string JRBTin { get; set; }
}
