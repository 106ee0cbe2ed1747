/*
 * Inputs for an under-remittance notice workbook. ReferenceNumber selects the employer, and the
 * other text values are copied into the notice as given.
 */
using Application.Abstractions.Messaging;

namespace Application.Handlers.Queries.AnnualReturnNotice;

public class GenerateAnnualReturnUnderRemittanceNoticeQuery : IQuery<byte[]>
{
    public string SentString { get; set; }
    public string ReferenceNumber { get; set; }
    public string EmailAddress { get; set; }
    public int? TaxYear { get; set; }
    public string ReportVersion { get; set; }
}
