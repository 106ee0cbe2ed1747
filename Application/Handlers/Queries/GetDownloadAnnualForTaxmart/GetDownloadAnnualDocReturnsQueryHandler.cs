/*
 * Streams a stored supporting document for an annual return, found by its id. The row must not be
 * deleted and, when the user context has a UTIN, must belong to that agent. Its path must also
 * exist on disk; otherwise the result is NotFound. The content type is chosen from the file name.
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

internal sealed class GetDownloadAnnualDocReturnsQueryHandler(IEmployerSupportRepository employerSupportRepository, IUserContext userContext,
    IFileStore fileStore, IExcelUtility excelUtility, ILogger<GetDownloadAnnualDocReturnsQueryHandler> logger)
    : IQueryHandler<GetDownloadAnnualDocReturnsQuery, DownloadFileResponse>
{
    public async Task<ErrorOr<DownloadFileResponse>> Handle(GetDownloadAnnualDocReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var ownUtin = userContext.Utin;
            // Only FilePath and FileName are read, so the rest of the row is never loaded.
            var saved = await employerSupportRepository
                .Get(x => x.Id == request.Id && x.IsDeleted == false && (string.IsNullOrEmpty(ownUtin) || x.TaxAgentUtin == ownUtin))
                .Select(x => new { x.FilePath, x.FileName })
                .FirstOrDefaultAsync(cancellationToken);
            // A missing row, an empty path and a path with no file behind it all give the same
            // NotFound, so a caller cannot tell another agent's document from one that does not
            // exist.
            if (string.IsNullOrEmpty(saved?.FilePath) || !File.Exists(saved.FilePath))
            {
                return Errors.Common.NotFound("AnnualReturnDoc", "Supporting document not found.");
            }

            // The stream opened here is passed on in the response and is not disposed in this
            // method.
            return new DownloadFileResponse
            {
                ContentStream = fileStore.OpenRead(saved.FilePath),
                ContentType = excelUtility.GetContentType(saved.FileName),
                FileName = saved.FileName
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while downloading annual return document {Id}", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
