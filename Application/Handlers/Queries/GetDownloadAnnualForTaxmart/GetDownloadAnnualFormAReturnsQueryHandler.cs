/*
 * Streams the uploaded Form A sheet behind one filed Form A line. FormAReturnScope decides which
 * lines are visible, using the repository, the user repository and the user context. Its errors
 * are passed straight back, and the id lookup is applied to the query it returns. The file must be
 * recorded and present on disk before it is opened, and the content type follows the stored file
 * name.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Handlers.Queries.AllFormAReturn;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDownloadAnnualForTaxmart;

// The id is that of any filed line of the return; every line of one upload keeps the same sheet.
internal sealed class GetDownloadAnnualFormAReturnsQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository,
    IUserRespository userRepository, IUserContext userContext, IFileStore fileStore, IExcelUtility excelUtility,
    ILogger<GetDownloadAnnualFormAReturnsQueryHandler> logger)
    : IQueryHandler<GetDownloadAnnualFormAReturnsQuery, DownloadFileResponse>
{
    public async Task<ErrorOr<DownloadFileResponse>> Handle(GetDownloadAnnualFormAReturnsQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var returns = await FormAReturnScope.VisibleReturnsAsync(employerFormAReturnsRepository, userRepository, userContext);
            // Errors from the scope check are returned unchanged and without logging, before any
            // line is read.
            if (returns.IsError)
            {
                return returns.Errors;
            }

            // The id filter is added to the visible query, so a line outside the caller's scope is
            // simply not found.
            var line = await returns.Value.FirstOrDefaultAsync(x => x.Id == request.Id, cancellationToken);
            // A missing line, an empty path and a path with no file behind it all give the same
            // NotFound.
            if (line is null || string.IsNullOrEmpty(line.ReturnFilePath) || !File.Exists(line.ReturnFilePath))
            {
                return Errors.Common.NotFound("FormA.Download", "The Form A return file was not found.");
            }

            return new DownloadFileResponse
            {
                ContentStream = fileStore.OpenRead(line.ReturnFilePath),
                ContentType = excelUtility.GetContentType(line.ReturnFileName),
                FileName = line.ReturnFileName
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while downloading Form A return {Id}", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
