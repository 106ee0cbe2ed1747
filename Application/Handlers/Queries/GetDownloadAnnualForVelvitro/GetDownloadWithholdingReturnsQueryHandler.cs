/*
 * Streams the uploaded sheet whose WhtTransReferenceNumber equals the requested id. No user
 * context is consulted, so the lookup depends only on that reference. A missing record gives
 * NotFound, and any exception is logged and returned as a database error.
 */
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDownloadAnnualForVelvitro;

internal sealed class GetDownloadWithholdingReturnsQueryHandler(IWithholdingReturnRepository withholdingReturnRepository, IFileStore fileStore,
    IExcelUtility excelUtility, ILogger<GetDownloadWithholdingReturnsQueryHandler> logger)
    : IQueryHandler<GetDownloadWithholdingReturnsQuery, DownloadFileResponse>
{
    public async Task<ErrorOr<DownloadFileResponse>> Handle(GetDownloadWithholdingReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // IsDeleted != true keeps rows whose flag is false or null. Rows without a
            // ReturnFilePath are excluded here, so the null check below covers both missing and
            // fileless records. The whole entity is loaded because both the path and the name are
            // needed.
            var withholdingReturn = await withholdingReturnRepository.Get(x => x.WhtTransReferenceNumber == request.Id && x.IsDeleted != true && x.ReturnFilePath != null)
                .FirstOrDefaultAsync(cancellationToken);
            if (withholdingReturn is null)
            {
                return Errors.Common.NotFound("WithholdingReturn.NotFound", "No uploaded sheet has this reference number.");
            }

            // The content type comes from the stored file name, and the open stream is passed on
            // in the response.
            return new DownloadFileResponse
            {
                ContentStream = fileStore.OpenRead(withholdingReturn.ReturnFilePath),
                ContentType = excelUtility.GetContentType(withholdingReturn.ReturnFileName),
                FileName = withholdingReturn.ReturnFileName
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while downloading withholding return {Reference}", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
