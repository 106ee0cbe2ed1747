/*
 * Lists withholding returns for one tax year, optionally only financial or only non-financial
 * ones. The list is limited to the caller's agent when the user context carries a UTIN. The
 * handler only builds the filter; the repository's WithholdingResponsesAsync runs it and shapes
 * the response list.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Messaging;
using Application.Models.Withholding;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.WithholdingReturns;

internal sealed class GetWithholdingReturnsQueryHandler(IWithholdingReturnRepository withholdingReturnRepository, IUserContext userContext,
    ILogger<GetWithholdingReturnsQueryHandler> logger)
    : IQueryHandler<GetWithholdingReturnsQuery, List<WithholdingResponse>>
{
    public async Task<ErrorOr<List<WithholdingResponse>>> Handle(GetWithholdingReturnsQuery request, CancellationToken cancellationToken)
    {
        // The year stays text and is compared exactly as given, with no parsing or trimming.
        if (string.IsNullOrWhiteSpace(request.TaxYear))
        {
            return Errors.Common.Validation("WithholdingReturn.TaxYear", "No tax year was supplied.");
        }

        try
        {
            // A user tied to an agent sees that agent's returns; staff without a UTIN see every agent's.
            var taxAgentUtin = userContext.Utin;
            // A null IsFinancial leaves that filter off and gives both kinds. Get returns a query
            // that has not run yet.
            var returns = withholdingReturnRepository.Get(x => x.TaxYear == request.TaxYear
                && (request.IsFinancial == null || x.IsFinancial == request.IsFinancial)
                && (string.IsNullOrEmpty(taxAgentUtin) || x.TaxAgentUtin == taxAgentUtin));
            return await withholdingReturnRepository.WithholdingResponsesAsync(returns, cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving withholding returns for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
