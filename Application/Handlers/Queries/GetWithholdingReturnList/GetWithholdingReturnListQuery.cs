/*
 * Carries the filters for listing withholding returns: a text tax year, plus an optional financial
 * flag, tax agent id, month, file-uploaded filter and tax-relief filter.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.Withholding;

namespace Application.Handlers.Queries.GetWithholdingReturnList;

public class GetWithholdingReturnListQuery : IQuery<Response<IQueryable<WithholdingResponse>>>
{
    public string taxYear { get; set; }
    public bool? isFinancial { get; set; }
    public Guid? taxAgentId { get; set; }
    public int? monthId { get; set; }
    public bool? FilterByFileUploaded { get; set; }
    public bool? FilterByTaxRelief { get; set; }
}
