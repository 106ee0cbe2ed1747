/*
 * Names the Form A return by agent UTIN and tax year; an empty UTIN means the caller's.
 */
using Application.Abstractions.Messaging;
using Application.Models.FormA;

namespace Application.Handlers.Queries.FormAReturnDetail;

public class GetFormAReturnDetailQuery : IQuery<FormAReturnDetailDto>
{
    public string TaxAgentUtin { get; set; }
    public string TaxYear { get; set; }
}
