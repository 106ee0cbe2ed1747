/*
 * Builds a payer's dashboard totals. It picks the payer UTIN from the query or the user context,
 * then fetches the per-kind, per-year statistics from PayerReturnStatistics. It folds those over
 * all years into one count per return kind and one tax total. A missing UTIN is a validation
 * error; a failing query is logged and returned as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Models.DashboardDtos;
using Domain.Enums;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DashBoard.GetDashBoardStats;

internal sealed class GetDashBoardStatsQueryHandler : IQueryHandler<GetDashBoardStatsQuery, DashboardResponseDto>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly ILogger<GetDashBoardStatsQueryHandler> _logger;

    public GetDashBoardStatsQueryHandler(IUnitOfWork unitOfWork, IUserContext userContext, ILogger<GetDashBoardStatsQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _logger = logger;
    }

    public async Task<ErrorOr<DashboardResponseDto>> Handle(GetDashBoardStatsQuery request, CancellationToken cancellationToken)
    {
        // Without a payer in the body the signed-in payer's own returns are counted.
        var payerUtin = !string.IsNullOrEmpty(request.PayerUtin) ? request.PayerUtin : _userContext.Utin;
        // Reached only when the query names no payer and the user context carries no UTIN either;
        // no database call is made then.
        if (string.IsNullOrEmpty(payerUtin))
        {
            return Errors.Common.Validation("PayerUtin", "Payer UTIN is required");
        }

        try
        {
            var statistics = await PayerReturnStatistics.ForPayerAsync(_unitOfWork, payerUtin, cancellationToken);
            // Sums counts across every tax year of one kind, matched by exact string. A kind with
            // rows of 2 and 3 yields 5, and a kind with no rows yields 0. The names passed are the
            // enum member names, so they must stay equal to the labels PayerReturnStatistics
            // writes.
            int Count(string type) => statistics.Where(x => x.ReturnType == type).Sum(x => x.Count);
            // Assessments are counted by the constant PayerReturnStatistics.Assessment, since the
            // statistics do not label them with a ReturnTypes name.
            return new DashboardResponseDto
            {
                AnnualReturnCount = Count(nameof(ReturnTypes.Annual)),
                FormAReturnCount = Count(nameof(ReturnTypes.FormAReturns)),
                MonthlyReturnCount = Count(nameof(ReturnTypes.Monthly)),
                WithholdingReturnCount = Count(nameof(ReturnTypes.Withholding)),
                DirectAssessmentCount = Count(PayerReturnStatistics.Assessment),
                // Form A projects the year and the monthly returns repeat what the annual return states, so the tax
                // remitted is the annual returns' and the withholding returns'.
                TotalTaxRemitted = statistics.Where(x => x.ReturnType is nameof(ReturnTypes.Annual) or nameof(ReturnTypes.Withholding)).Sum(x => x.TotalTax),
            };
        }
        catch (Exception ex)
        {
            // The UTIN logged is the resolved one, so it shows the user-context UTIN when the
            // query gave none.
            _logger.LogError(ex, "An error occurred while retrieving dashboard statistics for {PayerUtin}", payerUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
