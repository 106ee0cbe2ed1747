/*
 * Defines two requests: the annual return list for a tax year given as text, and a TCC info status
 * lookup by taxpayer reference and an optional year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReturn;

public record GetAnnualReturnListQuery(string taxYear) : IQuery<Response<IQueryable<EmployerReturnsDto>>>;

/// <summary>
/// TaxYear is nullable, so a lookup can leave the year unset.
/// </summary>
public class GetTCCInfoStatusQuery : IQuery<MessageClass>
{
    public string TaxPayerRefNo { get; set; }
    public int? TaxYear { get; set; }
}
