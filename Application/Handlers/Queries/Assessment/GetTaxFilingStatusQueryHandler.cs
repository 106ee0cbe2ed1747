/*
 * Reports whether a payer has a direct assessment for one year, treating the one with the highest
 * AssessmentCount as the latest. When no exception occurs, the reply is StatusId 1 with that
 * assessment's details, or StatusId -1 with null details when none exists.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Assessment;

using Domain.Application.Entities.DirectAssessments;

internal sealed class GetTaxFilingStatusQueryHandler : IQueryHandler<GetTaxFilingStatusQuery, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetTaxFilingStatusQueryHandler> _logger;

    public GetTaxFilingStatusQueryHandler(IUnitOfWork unitOfWork, ILogger<GetTaxFilingStatusQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(GetTaxFilingStatusQuery request, CancellationToken cancellationToken)
    {
        // The UTIN check comes before the try, so a blank UTIN is a validation error and is not
        // logged.
        if (string.IsNullOrWhiteSpace(request.PayerUtin))
        {
            return Errors.Common.Validation("PayerUtin", "Payer UTIN is required");
        }

        try
        {
            // A missing assessment year falls back to the server's local current year.
            var year = Convert.ToString(request.AssessmentYear ?? DateTime.Now.Year);
            // The highest count wins, so if the payer has assessments with counts 1, 2 and 3 for
            // the year, the third is reported.
            var latest = await _unitOfWork.Set<DirectAssessment>().Where(x => x.PayerUtin == request.PayerUtin && x.TaxYear == year)
                .OrderByDescending(x => x.AssessmentCount).FirstOrDefaultAsync(cancellationToken);

            return new MessageClass
            {
                StatusId = latest is null ? -1 : 1,
                Message = latest is null ? $"No return filed for {year}." : $"Return filed for {year}.",
                Data = new
                {
                    request.PayerUtin,
                    AssessmentYear = year,
                    IsFiled = latest is not null,
                    latest?.AssessmentNumber,
                    latest?.PaymentCode,
                    latest?.Amount,
                    latest?.TotalAmountPaid,
                    FiledOn = latest?.AddedOn,
                },
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving the filing status of {PayerUtin}", request.PayerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
