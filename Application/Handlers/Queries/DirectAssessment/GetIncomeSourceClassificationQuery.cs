/*
 * Carries the payer UTIN to classify and the tax year as text.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Queries.DirectAssessment;

public class GetIncomeSourceClassificationQuery : IQuery<MessageClass>
{
    public string IncomeClassifyId { get; set; }
    public string TaxYear { get; set; }
}
