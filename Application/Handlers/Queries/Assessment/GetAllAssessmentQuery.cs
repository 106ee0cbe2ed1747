/*
 * Three query inputs over direct assessments. The first covers a year's assessments, optionally
 * narrowed to one agent's staff or to PAYE returns. The second covers a taxpayer's objections by
 * reference number, and the third a payer's filing status for one year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using SharedKernel;

namespace Application.Handlers.Queries.Assessment;

public class GetAllAssessmentQuery : IQuery<Response<IQueryable<AssessmentDto>>>
{
    public string TaxAgentUtin { get; set; }
    public string TaxYear { get; set; }
    public bool IsFilterPayeOnly { get; set; }
}

public class GetAssessmentObjectionQuery : IQuery<MessageClass>
{
    public string TaxPayerRefNo { get; set; }
}

public class GetTaxFilingStatusQuery : IQuery<MessageClass>
{
    public string PayerUtin { get; set; }
    public int? AssessmentYear { get; set; }
}
