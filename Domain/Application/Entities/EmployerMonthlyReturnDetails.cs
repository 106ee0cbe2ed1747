/*
 * Describes one staff member's line in an employer's monthly return. The class has no base type
 * and holds its own long MonthlyReturnsId, with nullable MonthId, PeriodId and MerchantId values
 * beside the Month, FiscalPeriod and Merchant navigation properties. It stores monthly income,
 * deductions, reliefs and tax, staff placement details, and approval, authorization, transfer and
 * soft-delete fields.
 */
using System;
using Domain.Application.Entities.BaseModels;
using Domain.Application.Entities.Merchants;
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerMonthlyReturnDetails 
{
    /// <summary>
    /// MonthlyReturnsId is a non-nullable long, so it reads 0 until assigned.
    /// </summary>
    public long MonthlyReturnsId { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentReferenceNumber { get; set; }
    public string Surname { get; set; }
    public string Othernames { get; set; }
    public string StaffId { get; set; }
    public string TaxPayerUtin { get; set; }
    public string Designation { get; set; }
    public string ClassOfEmployee { get; set; }
    public string StaffLocation { get; set; }
    public string SubsidiaryCompany { get; set; }
    public decimal? TotalMonthIncome { get; set; }
    public decimal? TotalDeductions { get; set; }
    public decimal? Reliefs { get; set; }
    public decimal? TaxDeducted { get; set; }
    public decimal? TaxPayable { get; set; }
    public decimal? NetTax { get; set; }
    public string PeriodValue { get; set; }
    public int? MonthId { get; set; }
    public int? TaxYear { get; set; }
    public int? PeriodId { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string BatchId { get; set; }
    public string UploadMode { get; set; }
    public int? MerchantId { get; set; }
    public long? EmployerMonthlyReturnsId { get; set; }
    public bool? IsTransferedToTaxsmart { get; set; }
    public bool? IsAuthorizedToTaxsmart { get; set; }
    public DateTime? AuthorizedOn { get; set; }
    public string AuthorizedBy { get; set; }
    public int? ReturnType { get; set; }
    public bool? IsApproved { get; set; }
    public bool? IsDeleted { get; set; }
    public string DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    /// <summary>
    /// Month uses the Months type, unlike the Months fields of the annual return classes, which are
    /// a string or an int.
    /// </summary>
    public Months Month { get; set; }
    public FiscalPeriod FiscalPeriod { get; set; }
    public Merchant Merchant { get; set; }
}
