/*
 * Records one staff member's Form A return, keyed by a long through Entity<long>, with a Merchant
 * navigation beside the nullable MerchantId. It combines nullable income parts and reliefs, a
 * service period given by start and end dates plus a month count, the return file's path and name,
 * and fields tracking deletion and follow-up.
 */
using System;
using Domain.Application.Entities.Merchants;
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerFormAReturns: Entity<long>
{
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string ClassOfEmployee { get; set; }
    public bool? WorkedOn { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public DateTime? StartMonthDate { get; set; }
    public DateTime? EndMonthDate { get; set; }
    public int? Months { get; set; }
    public decimal? BasicSalary { get; set; }
    public decimal? HousingAllowance { get; set; }
    public decimal? TransportAllowance { get; set; }
    public decimal? OtherAllowances { get; set; }
    public decimal? TotalIncome { get; set; }
    /// <summary>
    /// ActualTotalIncome and the two monthly totals are double rather than decimal, so arithmetic
    /// mixing them with TotalIncome or TaxPayable needs an explicit conversion.
    /// </summary>
    public double? ActualTotalIncome { get; set; }
    public double TotalMonthlyIncome { get; set; }
    public double TotalMonthlyTaxPayable { get; set; }    
    public decimal? PensionRelief { get; set; }
    public decimal? NHFRelief { get; set; }
    public decimal? NHISRelief { get; set; }
    public decimal? TaxPayable { get; set; }
    public decimal? Reliefs { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public string Year { get; set; }
    public string ReturnFilePath { get; set; }
    public string ReturnFileName { get; set; }
    public bool? IsDirectFiling { get; set; }
    public string ContactPersonMail { get; set; }
    public int? MerchantId { get; set; }
    /// <summary>
    /// IsDeleted is a non-nullable bool, defaulting to false, unlike the nullable flags around it.
    /// </summary>
    public bool IsDeleted { get; set; }
    public string Deletedby { get; set; }
    public DateTime? DeletedDate { get; set; }
    public bool? IsAttendedTo { get; set; }
    public DateTime? AttendedToDate { get; set; }
    public string AttendedToBy { get; set; }
    public string UploadMode { get; set; }
    public int? ReturnType { get; set; }
    public bool? ActiveInService { get; set; }
    public DateTime? ExitDate { get; set; }
    public Merchant Merchant { get; set; }
}
