/*
 * Request bodies for the account, tax computation, registration approval and returns routes. Grid
 * requests carry DevExtreme DataSourceLoadOptions for paging, sorting and filtering beside their
 * own filters. Most filters are nullable or text, so a missing value can be told apart from a
 * given one.
 */
using DevExtreme.AspNet.Mvc;

namespace Application.Models;

public class ChangePasswordRequest
{
    public string CurrentPassword { get; set; }
    public string NewPassword { get; set; }
}

public class PasswordRecoverRequest
{
    public string Email { get; set; }
}

public class ResetPasswordRequest
{
    public string VerificationToken { get; set; }
    public string NewPassword { get; set; }
    /// <summary>
    /// MustChangePassword and AdminRequest default to false when a client leaves them out.
    /// </summary>
    public bool MustChangePassword { get; set; }
    public bool AdminRequest { get; set; }
}

public class GetPasswordRequest
{
    public string PayerUtin { get; set; }
}

public class UserLoadoptionDto
{
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// All amounts are non-nullable decimals, so fields left out arrive as zero, and NoOfMonths arrives
/// as 0.
/// </summary>
public class ComputedTaxRequest
{
    public decimal GrossIncome { get; set; }
    public decimal OtherTaxableIncome { get; set; }
    public int NoOfMonths { get; set; }
    public string TaxFiscalPeriod { get; set; }
    public decimal HealthInsurance { get; set; }
    public decimal HousingFund { get; set; }
    public decimal LifeAssurance { get; set; }
    public decimal Pension { get; set; }
    public decimal Gratuity { get; set; }
    public string PayerUtin { get; set; }
}

public class ApproveTaxPayerRequest
{
    public string ContactEmail { get; set; }
    public string ContactPhoneNo { get; set; }
}

public class DisApproveTaxPayerRegistrationRequest
{
    public string ContactEmail { get; set; }
    public string Reason { get; set; }
}

public class ApproveTaxAgentRequest
{
    public string AdhocRegID { get; set; }
}

public class GetFailedStaffRegistrationDto
{
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class SelectedReturnParametersDto
{
    public int? TaxYear { get; set; }
    public string SupportDocName { get; set; }
    public int? ProcessingStage { get; set; }
    public string PayerUtin { get; set; }
    public int? MonthId { get; set; }
    public bool? IsFinancial { get; set; }
}

public class GetAnnualReturnRequestDto
{
    public string taxYear { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class EmployerReturnRequestDto
{
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class AnnualReturnDetailRequest
{
    public int? TaxYear { get; set; }
    public long? EmployerReturnsId { get; set; }
}

public class AnnualReturnDetailsRequestDto
{
    public int? taxYear { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// taxYear is text here. AnnualReturnDeadline.FinalDateAsync, which also takes the year as text,
/// treats an empty one as the previous calendar year.
/// </summary>
public class GetAnnualReturnsSubmittedLateRequestDto
{
    public string taxYear { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// Carries identifiers for several return kinds at once: a withholding reference, a month as text
/// and a nullable year, beside TypeOfReturn.
/// </summary>
public class SendReturnsAcknowledgedmentRequestDto
{
    public string WhtTransReferenceNumber { get; set; }
    public string Month { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TypeOfReturn { get; set; }
    public int? TaxYear { get; set; }
}

public class WithdrawAnnualReturnDto
{
    public string TaxAgentUtin { get; set; }
    public int? TaxYear { get; set; }
}

/// <summary>
/// VerifiedAmountPaid is a nullable decimal here, while AnnualReturnsSubmittedReview holds the
/// same-named figure as text.
/// </summary>
public class EmployerReturnsPayInfoDto
{
    public string PayerUtin { get; set; }
    public int? TaxYear { get; set; }
    public string CourtesyTitle { get; set; }
    public string Area { get; set; }
    public string City { get; set; }
    public string Number { get; set; }
    public string Salutation { get; set; }
    public decimal? VerifiedAmountPaid { get; set; }
}

public class DisplayAllAnnualReviewRequest
{
    public string taxYear { get; set; }
    public string taxAgentUtin { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// taxYear is int? here, while several other requests send the year as text.
/// </summary>
public class SearchStaffInReturnsRequestDto
{
    public string taxAgentUtin { get; set; }
    public int? taxYear { get; set; }
    public DataSourceLoadOptions loadOptions { get; set; }
}

/// <summary>
/// One of several wrappers that hold only grid load options and no filter of their own.
/// </summary>
public class LoadOptionDto
{
    public DataSourceLoadOptions loadOptions { get; set; }
}

public class DownloadAnnualReturnsSubmittedRequestDto
{
    public long Id { get; set; }
}

public class GetAllFormAReturnsList
{
    public string taxYear { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class GetAllFormAReturnDetailsRequest
{
    public string taxYear { get; set; }
    public string selectedMonth { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class GetAllFormAReturnSummary
{
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class EmployerMonthlyRequestDto
{
    public string taxYear { get; set; }
    /// <summary>
    /// selectedMonth is text. MonthlyReturnLookup.FindMonthAsync trims such text and matches it
    /// against a month's MonthId or against its name in any case.
    /// </summary>
    public string selectedMonth { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// Identifies a monthly return both by EmployerReturnsId and by year, month text and agent, each of
/// them optional.
/// </summary>
public class MonthlyReturnsDetailsDto
{
    public int? TaxYear { get; set; }
    public long? EmployerReturnsId { get; set; }
    public string Month { get; set; }
    public string TaxAgentName { get; set; }
    public string TaxAgentUtin { get; set; }
}

public class GetMonthlyReturnSummaryRequest
{
    public int? TaxYear { get; set; }
    public string TaxAgentUtin { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class DisplayMonthlyReturnDetailsListRequest
{
    public string selectedMonth { get; set; }
    public string taxAgentUtin { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class SummaryOfMonthScheduleByMonthRequest
{
    public string taxAgentUtin { get; set; }
    public string selectedMonth { get; set; }
}

/// <summary>
/// Also carries taxAgentUtin beside the year and the financial filter.
/// </summary>
public class GetWithHoldingReturnRequestSummary
{
    public string taxYear { get; set; }
    public string taxAgentUtin { get; set; }
    public bool? isFinancial { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// Unlike the UTIN strings used elsewhere, the agent here is picked by a Guid id, and monthId
/// narrows the request to one month.
/// </summary>
public class GetWithHoldingRequestList
{
    public string taxYear { get; set; }
    public bool? isFinancial { get; set; }
    public Guid? taxAgentId { get; set; }
    public int? monthId { get; set; }
    public bool? FilterByFileUploaded { get; set; }
    public bool? FilterByTaxRelief { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// Mirrors the TaxYear and IsFinancial of GetWithholdingReturnsQuery, plus grid options. In that
/// query a null IsFinancial applies no filter and a blank year fails validation.
/// </summary>
public class WithholdingReturnRequest
{
    public string TaxYear { get; set; }
    public bool? IsFinancial { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// taxYear is a plain int, so an omitted year binds as 0 instead of null.
/// </summary>
public class EmployerDataFormRequestDto
{
    public string payerUtin { get; set; }
    public int taxYear { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class FiscalPeriodRequest
{
    public string TransType { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

/// <summary>
/// Identifies the upload being checked by payer, return type text, and optional year and month ids.
/// </summary>
public class ValidateUploadedReturnsRequest
{
    public string payerUtin { get; set; }
    public string returnType { get; set; }
    public int? taxYear { get; set; }
    public int? monthId { get; set; }
}

public class SourceDataByReturnTypeRequest
{
    public string returnType { get; set; }
    public string batchId { get; set; }
    public string payerUtin { get; set; }
    public DataSourceLoadOptions loadOptions { get; set; }
}

/// <summary>
/// TaxYear is text here while many other requests use int?, and IsFilterPayeOnly defaults to false.
/// </summary>
public class AssessmentRequestDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxYear { get; set; }
    public bool IsFilterPayeOnly { get; set; }
    public DataSourceLoadOptions LoadOptions { get; set; }
}

public class GetDashBoardRequest
{
    public string PayerUtin { get; set; }
}
