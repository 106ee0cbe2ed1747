/*
 * Returns the withholding summary of one tax agent for one tax year, optionally limited by the
 * IsFinancial flag. The handler only builds the filter. WithholdingResponsesAsync runs it and
 * shapes the rows, and the result is wrapped as an IQueryable. Tax year and UTIN are text and must
 * both be non-blank. A null isFinancial applies no flag filter. Exceptions are logged and returned
 * as a database error.
 */
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.Withholding;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetWithHoldingReturnSummary;

internal sealed class GetWithHoldingReturnQueryHandler(IWithholdingReturnRepository withholdingReturnRepository, ILogger<GetWithHoldingReturnQueryHandler> logger)
    : IQueryHandler<GetWithHoldingReturnQuery, Response<IQueryable<WithholdingResponse>>>
{
    public async Task<ErrorOr<Response<IQueryable<WithholdingResponse>>>> Handle(GetWithHoldingReturnQuery request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.taxYear) || string.IsNullOrWhiteSpace(request.taxAgentUtin))
        {
            return Errors.Common.Validation("WithholdingReturn.Summary", "Tax year and tax agent UTIN are required.");
        }

        try
        {
            // This only builds the query; it runs inside WithholdingResponsesAsync. Tax year and
            // UTIN are compared as exact strings.
            var returns = withholdingReturnRepository.Get(x => x.TaxYear == request.taxYear && x.TaxAgentUtin == request.taxAgentUtin
                && (request.isFinancial == null || x.IsFinancial == request.isFinancial));
            var summary = await withholdingReturnRepository.WithholdingResponsesAsync(returns, cancellationToken);
            return Response<IQueryable<WithholdingResponse>>.Success(summary.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the withholding summary of {TaxAgentUtin} for Tax Year: {TaxYear}", request.taxAgentUtin, request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
