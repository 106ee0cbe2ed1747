/*
 * Builds an under-remittance notice as an xlsx byte array for one employer and tax year. The
 * reference is resolved to a UTIN, and that employer's figures are taken from the annual review
 * list query sent through MediatR. The figures and the request's own fields are then laid out as a
 * two-column Item and Value table. A failed review query is passed on, and an employer missing
 * from the review yields NotFound.
 */
using System.Data;
using Application.Abstractions.Data;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Handlers.Queries.GetAnnualReturn;
using Domain.Application.Entities.Users;
using ErrorOr;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AnnualReturnNotice;

internal sealed class GenerateAnnualReturnUnderRemittanceNoticeQueryHandler(
    ISender sender,
    IUnitOfWork unitOfWork,
    IExcelUtility excelUtility,
    ILogger<GenerateAnnualReturnUnderRemittanceNoticeQueryHandler> logger) : IQueryHandler<GenerateAnnualReturnUnderRemittanceNoticeQuery, byte[]>
{
    public async Task<ErrorOr<byte[]>> Handle(GenerateAnnualReturnUnderRemittanceNoticeQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The reference is the employer's UTIN or its tax agent reference number.
            var agent = await unitOfWork.Set<User>().AsNoTracking()
                .FirstOrDefaultAsync(u => u.PayerUtin == request.ReferenceNumber || u.TaxAgentReferenceNo == request.ReferenceNumber, cancellationToken);
            // When no user matches, the reference itself is treated as the UTIN, so the UTIN of an
            // employer with no user record still works.
            var taxAgentUtin = agent?.PayerUtin ?? request.ReferenceNumber;

            // The figures are the review list's own, so the notice always agrees with it.
            var review = await sender.Send(new GetAllAnnualReviewReturnsListQuery(request.TaxYear?.ToString()), cancellationToken);
            if (review.IsError)
            {
                return review.Errors;
            }

            // Only the first review row with this UTIN is used if several match.
            var employer = review.Value.Data.FirstOrDefault(x => x.TaxAgentUtin == taxAgentUtin);
            if (employer is null)
            {
                return Errors.Common.NotFound("AnnualReturn.Review", "No annual return under review for that employer and year.");
            }

            // The table has fifteen rows in fixed order, and request values are written as given,
            // even when null.
            var notice = new DataTable("Under-remittance notice");
            notice.Columns.Add("Item");
            notice.Columns.Add("Value");
            notice.Rows.Add("Reference number", request.ReferenceNumber);
            notice.Rows.Add("Employer", employer.TaxAgentName);
            notice.Rows.Add("Employer UTIN", employer.TaxAgentUtin);
            notice.Rows.Add("Email address", request.EmailAddress);
            notice.Rows.Add("Tax year", employer.TaxYear);
            notice.Rows.Add("Sent", request.SentString);
            notice.Rows.Add("Report version", request.ReportVersion);
            notice.Rows.Add("Gross income", employer.GrossIncome);
            notice.Rows.Add("Tax payable", employer.TaxPayable);
            notice.Rows.Add("Tax deducted", employer.TaxDeducted);
            notice.Rows.Add("Tax remitted", employer.TaxRemitted);
            notice.Rows.Add("Verified amount paid", employer.VerifiedAmountPaid);
            notice.Rows.Add("Under-deduction", employer.UnderDeduction);
            notice.Rows.Add("Under-remittance", employer.UnderRemittance);
            notice.Rows.Add("Total liability", employer.TotalLiability);

            using var stream = new MemoryStream();
            // The workbook is written into a memory stream and returned as bytes; the stream is
            // disposed when the method returns.
            excelUtility.WriteExcelWithNPOI(notice, ".xlsx").Write(stream);
            return stream.ToArray();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while generating the under-remittance notice for {ReferenceNumber}", request.ReferenceNumber);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
