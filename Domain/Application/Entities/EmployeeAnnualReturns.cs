/*
 * Holds one employee's annual return row, keyed by a long through Entity<long>: names,
 * identifiers, nullable income, allowance, relief and tax amounts, and upload and deletion fields.
 * Only RegMode and ReturnType carry validation attributes, and every other value may stay null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Application.Entities.Merchants;
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployeeAnnualReturns: Entity<long>
{
    public long? EmployeeTempId { get; set; }
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string Months { get; set; }
    public decimal? Income { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HousingAllowance { get; set; }
    public decimal? TransportAllowance { get; set; }
    public decimal? OtherAllowance { get; set; }
    public decimal? BenefitInKind { get; set; }
    public decimal? Pension { get; set; }
    public decimal? HealthInsurance { get; set; }
    public decimal? HousingFund { get; set; }
    public decimal? LifeAssurance { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TaxRemitted { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxYear { get; set; }
    public DateTime? CreatedDate { get; set; }
    public string UploadMode { get; set; }
    /// <summary>
    /// EmployerReturnsId is a plain nullable long with no navigation property beside it, so any
    /// link to an employer return is held by value only.
    /// </summary>
    public long? EmployerReturnsId { get; set; }
    public bool? IsDeleted { get; set; }
    /// <summary>
    /// RegMode must be present and at most 10 characters, so validation rejects null and longer
    /// values.
    /// </summary>
    [MaxLength(10)]
    [Required]
    public string RegMode { get; set; }

    /// <summary>
    /// [Required] on a nullable int makes a null ReturnType fail validation even though the type
    /// allows null.
    /// </summary>
    [Required]
    public int? ReturnType { get; set; }
}
