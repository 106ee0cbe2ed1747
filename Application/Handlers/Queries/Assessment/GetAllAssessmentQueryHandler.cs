/*
 * Lists the direct assessments of one tax year, newest first. With an agent UTIN it keeps only
 * assessments of taxpayers on that agent's annual returns for the year. With IsFilterPayeOnly it
 * also drops everything but dual returns after loading.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Handlers.Commands.Assessment;
using Application.Helper;
using Application.Models;
using Domain.Application.Entities;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Assessment;

using Domain.Application.Entities.DirectAssessments;

internal sealed class GetAllAssessmentQueryHandler : IQueryHandler<GetAllAssessmentQuery, Response<IQueryable<AssessmentDto>>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetAllAssessmentQueryHandler> _logger;

    public GetAllAssessmentQueryHandler(IUnitOfWork unitOfWork, ILogger<GetAllAssessmentQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<IQueryable<AssessmentDto>>>> Handle(GetAllAssessmentQuery request, CancellationToken cancellationToken)
    {
        var usedTaxYear = !string.IsNullOrEmpty(request.TaxYear) ? request.TaxYear : Convert.ToString(DateTime.Now.Year);
        // Validation runs outside the try, so a year that is not an integer returns a validation
        // error instead of a logged failure. A missing year means the server's local current year.
        if (!int.TryParse(usedTaxYear, out var taxYear))
        {
            return Errors.Common.Validation("TaxYear", "Tax year must be a year");
        }

        try
        {
            // Reformatting the parsed number strips any surrounding spaces or leading zeros from
            // the request before comparing with the stored year text.
            var year = taxYear.ToString();
            var assessments = _unitOfWork.Set<DirectAssessment>().Where(x => x.TaxYear == year);
            if (!string.IsNullOrEmpty(request.TaxAgentUtin))
            {
                // An agent sees the assessments of the staff on its annual return for that year.
                var staff = _unitOfWork.Set<EmployerAnnualReturns>()
                    .Where(x => x.TaxAgentUtin == request.TaxAgentUtin && x.TaxYear == taxYear && x.IsDeleted != true)
                    .Select(x => x.TaxPayerUtin);
                assessments = assessments.Where(x => staff.Contains(x.PayerUtin));
            }

            var rows = await assessments.ToListAsync(cancellationToken);
            // This filter runs on the loaded rows, and an assessment for which AssessedReturn.Read
            // gives null is dropped.
            if (request.IsFilterPayeOnly)
            {
                // PAYE assessments are the dual returns: employment income taxed at source plus other income.
                rows = rows.Where(x => AssessedReturn.Read(x)?.ReturnKind == AssessedReturn.Dual).ToList();
            }

            // The Response receives a materialized list, so its IQueryable no longer queries the
            // database.
            return new Response<IQueryable<AssessmentDto>>(rows.OrderByDescending(x => x.AddedOn).Select(x => new AssessmentDto
            {
                AssessmentNumber = x.AssessmentNumber,
                PaymentCode = x.PaymentCode,
                PayerUtin = x.PayerUtin,
                TaxYear = x.TaxYear,
                Amount = x.Amount,
                TotalAmountPaid = x.TotalAmountPaid,
                AddedOn = x.AddedOn,
            }).ToList().AsQueryable(), true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving assessments for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
