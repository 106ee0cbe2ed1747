/*
 * Loads the withholding returns template from the TemplateFolders directory under the content
 * root, with the file name taken from AppSettings. It returns the file's bytes as a stream
 * together with the full path.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using ErrorOr;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharedKernel;

namespace Application.Handlers.Queries.WithholdingReturns;

internal sealed class DownloadWithholdingTemplateQueryHandler(IOptions<AppSettings> appSettings, IHostEnvironment env, ILogger<DownloadWithholdingTemplateQueryHandler> logger)
    : IQueryHandler<DownloadWithholdingTemplateQuery, (MemoryStream, string)>
{
    public async Task<ErrorOr<(MemoryStream, string)>> Handle(DownloadWithholdingTemplateQuery request, CancellationToken cancellationToken)
    {
        var fullPath = Path.Combine(env.ContentRootPath, "TemplateFolders", appSettings.Value.WithholdingReturnsTemplateName);
        // A missing file is reported as NotFound before any read is tried.
        if (!File.Exists(fullPath))
        {
            return Errors.Common.NotFound("WithholdingReturn.Template", "The withholding returns template was not found.");
        }

        try
        {
            // The whole file is read into memory. A MemoryStream built over a byte array starts at
            // position zero, so the caller can read it from the start.
            var memoryStream = new MemoryStream(await File.ReadAllBytesAsync(fullPath, cancellationToken));
            return (memoryStream, fullPath);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while reading the withholding returns template {Path}", fullPath);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
