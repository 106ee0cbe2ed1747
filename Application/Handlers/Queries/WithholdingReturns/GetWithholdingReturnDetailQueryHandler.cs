/*
 * Returns the beneficiary lines of one withholding return, found by its transaction reference
 * number, as DTOs in Id order. A blank reference fails validation before the database is touched.
 * No matching rows gives NotFound, and any exception is logged and returned as a DatabaseError.
 */
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Messaging;
using Application.Models.Withholding;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.WithholdingReturns;

internal sealed class GetWithholdingReturnDetailQueryHandler(IWithholdingReturnRepository withholdingReturnRepository, ILogger<GetWithholdingReturnDetailQueryHandler> logger)
    : IQueryHandler<GetWithholdingReturnDetailQuery, List<WithholdingReturnDetailDto>>
{
    public async Task<ErrorOr<List<WithholdingReturnDetailDto>>> Handle(GetWithholdingReturnDetailQuery request, CancellationToken cancellationToken)
    {
        // A reference made only of whitespace counts as missing.
        if (string.IsNullOrWhiteSpace(request.WhtTransReferenceNumber))
        {
            return Errors.Common.Validation("WithholdingReturn.Reference", "No reference number was supplied.");
        }

        try
        {
            // Only rows whose IsDeleted is true are excluded, so rows with a null IsDeleted count
            // as not deleted. The Select runs inside the query, so only the projected columns are
            // read.
            var details = await withholdingReturnRepository.Get(x => x.WhtTransReferenceNumber == request.WhtTransReferenceNumber && x.IsDeleted != true)
                .OrderBy(x => x.Id)
                .Select(x => new WithholdingReturnDetailDto
                {
                    BeneficiaryName = x.BeneficiaryName,
                    BeneficiaryTin = x.BeneficiaryTin,
                    TransactionNature = x.TransactionNature,
                    TransactionDate = x.TransactionDate,
                    TransactionAmount = x.TransactionAmount,
                    WhtRate = x.WhtRate,
                    WhtAmount = x.WhtAmount
                })
                .ToListAsync(cancellationToken);
            // A non-empty list converts implicitly into a successful ErrorOr, so every success
            // holds at least one line.
            return details.Count == 0
                ? Errors.Common.NotFound("WithholdingReturn.NotFound", "No withholding return has this reference number.")
                : details;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving withholding return {Reference}", request.WhtTransReferenceNumber);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
