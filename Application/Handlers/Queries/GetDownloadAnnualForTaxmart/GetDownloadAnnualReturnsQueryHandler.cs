/*
 * Streams the uploaded sheet of one annual return, found by its Id among non-deleted rows and
 * limited to the current agent when the user context has a UTIN. The recorded path must be
 * non-empty and must exist on disk before the store opens it; otherwise the result is NotFound.
 * The content type follows the saved file name.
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

internal sealed class GetDownloadAnnualReturnsQueryHandler(IEmployerReturnRepository employerReturnRepository, IUserContext userContext,
    IFileStore fileStore, IExcelUtility excelUtility, ILogger<GetDownloadAnnualReturnsQueryHandler> logger)
    : IQueryHandler<GetDownloadAnnualReturnsQuery, DownloadFileResponse>
{
    public async Task<ErrorOr<DownloadFileResponse>> Handle(GetDownloadAnnualReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var ownUtin = userContext.Utin;
            // Projecting only the path and name reads two columns. FirstOrDefaultAsync gives null
            // when nothing matches, and the saved?. check below handles that case.
            var saved = await employerReturnRepository
                .Get(x => x.Id == request.Id && x.IsDeleted == false && (string.IsNullOrEmpty(ownUtin) || x.TaxAgentUtin == ownUtin))
                .Select(x => new { x.ReturnFilePath, x.ReturnFileName })
                .FirstOrDefaultAsync(cancellationToken);
            if (string.IsNullOrEmpty(saved?.ReturnFilePath) || !File.Exists(saved.ReturnFilePath))
            {
                return Errors.Common.NotFound("AnnualReturn", "Annual return file not found.");
            }

            // From here on the open stream belongs to the response; nothing in this method closes
            // it.
            return new DownloadFileResponse
            {
                ContentStream = fileStore.OpenRead(saved.ReturnFilePath),
                ContentType = excelUtility.GetContentType(saved.ReturnFileName),
                FileName = saved.ReturnFileName
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while downloading annual return {Id}", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
