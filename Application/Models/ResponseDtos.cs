/*
 * Response shapes that services hand back to callers: rows for reviewing submitted annual returns,
 * document categories, file downloads and exports, upload checks, assessments, invoices and
 * monthly return summaries. The classes hold no logic. Each is a set of settable properties, so
 * any string or nullable member stays null unless the code that builds the object fills it.
 */
namespace Application.Models;

public class AnnualReturnsSubmittedReviewDto
{
    public long EmployerReturnsId { get; set; }
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    /// <summary>
    /// SubmittedOn is a string, so the date is formatted by whatever fills this object, not here.
    /// </summary>
    public string SubmittedOn { get; set; }
    public bool IsLateFine { get; set; }
}

public class DocumentCategoryResponseDto
{
    public int Id { get; set; }
    public Guid CategoryId { get; set; }
    public string CategoryName { get; set; }
    public bool IsCompulsory { get; set; }
}

/// <summary>
/// Holds the file as a Stream, unlike DownloadFileContent below, which keeps the whole file in a
/// byte array; whoever consumes the stream is left to dispose it.
/// </summary>
public class DownloadFileResponse
{
    public Stream ContentStream { get; set; }
    public string ContentType { get; set; }
    public string FileName { get; set; }
}

public class DownloadFileContent
{
    public byte[] Content { get; set; }
    public string ContentType { get; set; }
    public string FileName { get; set; }
}

public class ExportedFileDto
{
    public byte[] FileBytes { get; set; }
    public string FileName { get; set; }
}

public class ValidateUploadedReturnResponseDto
{
    public bool IsAlreadyFiled { get; set; }
    public string Message { get; set; }
}

public class AssessmentDto
{
    public string AssessmentNumber { get; set; }
    public string PaymentCode { get; set; }
    public string PayerUtin { get; set; }
    /// <summary>
    /// TaxYear is a string here, while the review and monthly DTOs use int?, so moving a year
    /// between them needs parsing.
    /// </summary>
    public string TaxYear { get; set; }
    public decimal Amount { get; set; }
    public decimal TotalAmountPaid { get; set; }
    public DateTime AddedOn { get; set; }
}

public class DirectTaxPayerIncomeTaxReturnsViewModel
{
    public string PayerUtin { get; set; }
    public string TaxYear { get; set; }
    public decimal GrossIncome { get; set; }
    public decimal OtherTaxableIncome { get; set; }
    public decimal TaxDeducted { get; set; }
    public decimal HealthInsurance { get; set; }
    public decimal HousingFund { get; set; }
    public decimal LifeAssurance { get; set; }
    public decimal Pension { get; set; }
    public decimal Gratuity { get; set; }
}

public class GenerateInvoiceResponse
{
    public string AssessmentNumber { get; set; }
    public string PaymentCode { get; set; }
    public string PayerUtin { get; set; }
    public string TaxYear { get; set; }
    public decimal Amount { get; set; }
}

public class MonthlyReturnResponseDto
{
    public string TaxAgentUtin { get; set; }
    public string TaxAgentName { get; set; }
    public int? TaxYear { get; set; }
    public string Month { get; set; }
    public decimal? TotalIncome { get; set; }
    public decimal? TotalTaxDeducted { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add or iterate detail rows without a null check.
    /// </summary>
    public List<EmployerReturn.EmployerMonthlyReturnDetailsDto> Details { get; set; } = new();
}
