/*
 * Withholding returns query messages: the lines of one return by reference, a parameterless
 * template download, and a tax year list with an optional financial filter.
 */
using Application.Abstractions.Messaging;
using Application.Models.Withholding;

namespace Application.Handlers.Queries.WithholdingReturns;

public class GetWithholdingReturnDetailQuery : IQuery<List<WithholdingReturnDetailDto>>
{
    public string WhtTransReferenceNumber { get; set; }
}

public record DownloadWithholdingTemplateQuery : IQuery<(MemoryStream, string)>;

public class GetWithholdingReturnsQuery : IQuery<List<WithholdingResponse>>
{
    public string TaxYear { get; set; }
    public bool? IsFinancial { get; set; }
}
