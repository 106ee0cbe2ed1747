/*
 * Streams the file uploaded for one monthly return, found by EmployerMonthlyReturnsId among
 * non-deleted rows and, when the user context has a UTIN, among that agent's rows only. A row
 * without a stored path gives NotFound. Otherwise the store opens the path, and the response
 * carries the saved file name.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDownloadAnnualForTaxmart;

internal sealed class GetDownloadAnnualMonthlyReturnsQueryHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUserContext userContext,
    IFileStore fileStore, IExcelUtility excelUtility, ILogger<GetDownloadAnnualMonthlyReturnsQueryHandler> logger)
    : IQueryHandler<GetDownloadAnnualMonthlyReturnsQuery, DownloadFileResponse>
{
    public async Task<ErrorOr<DownloadFileResponse>> Handle(GetDownloadAnnualMonthlyReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var ownUtin = userContext.Utin;
            var saved = await employerMonthlyReturnsRepository
                .Get(x => x.EmployerMonthlyReturnsId == request.Id && x.IsDeleted == false && (string.IsNullOrEmpty(ownUtin) || x.TaxAgentUtin == ownUtin))
                .Select(x => new { x.ReturnFilePath, x.ReturnFileName })
                .FirstOrDefaultAsync(cancellationToken);
            // This check covers both a missing row and a row whose ReturnFilePath is null or
            // empty.
            if (string.IsNullOrEmpty(saved?.ReturnFilePath))
            {
                return Errors.Common.NotFound("MonthlyReturn", "Monthly return file not found.");
            }

            // Here the content type is derived from ReturnFilePath, while the download name is
            // ReturnFileName.
            return new DownloadFileResponse
            {
                ContentStream = fileStore.OpenRead(saved.ReturnFilePath),
                ContentType = excelUtility.GetContentType(saved.ReturnFilePath),
                FileName = saved.ReturnFileName
            };
        }
        catch (Exception ex)
        {
            // Any exception from the lookup or the store is logged with the id and returned as a
            // database error.
            logger.LogError(ex, "An error occurred while downloading monthly return {Id}", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
