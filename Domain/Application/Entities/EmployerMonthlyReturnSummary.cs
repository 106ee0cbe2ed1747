/*
 * Summarises one employer monthly deduction: payment code, reference, amount and staff count for a
 * merchant, tax year, period and month. Like the details class it has no base type and keeps its
 * own long MonthlyDeductionAccountId. It pairs nullable id values with Merchant, FiscalPeriod and
 * Month navigations, and tracks soft deletion and a push to a repository with separate success and
 * failure flags.
 */
using System;
using Domain.Application.Entities.BaseModels;
using Domain.Application.Entities.Merchants;
using SharedKernel;

namespace Domain.Application.Entities;

public class EmployerMonthlyReturnSummary 
{
    public long MonthlyDeductionAccountId { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentReferenceNumber { get; set; }
    public string PaymentCode { get; set; }
    public string ReferenceNo { get; set; }
    public decimal? Amount { get; set; }
    public long StaffCount { get; set; }
    public string Narration { get; set; }
    public int? MerchantId { get; set; }
    public int? TaxYear { get; set; }
    public int? PeriodId { get; set; }
    public int? MonthId { get; set; }
    public string UploadMode { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public bool? IsDeleted { get; set; }
    public string DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public bool? IsPushedToRepository { get; set; }
    public bool? IsPushedToRepositoryFailed { get; set; }
    public Merchant Merchant { get; set; }
    public FiscalPeriod FiscalPeriod { get; set; }
    public Months Month { get; set; }
}
