/*
 * Imports an uploaded withholding tax sheet. It checks the file and the filing period, stores the
 * file, and reads the sheet against the configured template. It then queues one WithholdingReturn
 * per sheet row, all under one transaction reference. Finally it saves them together with any
 * attached support documents. Every row needs a beneficiary name, a transaction amount and a WHT
 * amount; otherwise the import stops with a row-numbered error before the save call is reached.
 * The reply gives the row count and returns the reference as Data.
 */
using System.Data;
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities;
using Domain.Application.Entities.Users;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharedKernel;

namespace Application.Handlers.Commands.WithholdingReturns;

internal sealed class ImportWithHoldingReturnCommandHandler(IWithholdingReturnRepository withholdingReturnRepository, IUnitOfWork unitOfWork,
    IUserContext userContext, IFileStore fileStore, IExcelUtility excelUtility, IOptions<AppSettings> appSettings,
    ILogger<ImportWithHoldingReturnCommandHandler> logger)
    : ICommandHandler<ImportWithHoldingReturnCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(ImportWithHoldingReturnCommand request, CancellationToken cancellationToken)
    {
        var parameters = request.ReturnsProperty;
        // An empty or blank PayerUtin means the caller files for itself, so the UTIN is taken from
        // the user context.
        var taxAgentUtin = string.IsNullOrWhiteSpace(parameters.PayerUtin) ? userContext.Utin : parameters.PayerUtin;
        if (request.File is null || request.File.Length == 0)
        {
            return Errors.Common.Validation("WithholdingReturn.File", "No return sheet was uploaded.");
        }

        // MonthId is nullable, and null fails this pattern just as 0 or 13 do, so only 1 to 12
        // passes.
        if (string.IsNullOrWhiteSpace(taxAgentUtin) || parameters.TaxYear is null || parameters.MonthId is not (>= 1 and <= 12))
        {
            return Errors.Common.Validation("WithholdingReturn.Parameters", "Payer UTIN, tax year and month (1 to 12) are required.");
        }

        try
        {
            // The upload is stored before it is read, and savedPath is used twice: as the reader's
            // input and as the ReturnFilePath kept on every row.
            var savedPath = await fileStore.SaveAsync(request.File, "withholding-returns", cancellationToken);
            // Template or read failures come back as errors from ReadChecked and are passed
            // straight to the caller.
            var sheet = ExcelImport.ReadChecked(excelUtility, savedPath, appSettings.Value.WithholdingReturnsTemplateName);
            if (sheet.IsError)
            {
                return sheet.Errors;
            }

            // The agent lookup only supplies the display name; when no user has this UTIN, the
            // rows are still filed with a null TaxAgentName.
            var agent = await unitOfWork.Set<User>().FirstOrDefaultAsync(u => u.PayerUtin == taxAgentUtin, cancellationToken);
            var createdAt = DateTime.UtcNow;
            // There is one reference per import: the UTC time as yyyyMMddHHmmss plus the first six
            // characters of a new GUID in upper case, for example WHT-<14 digits>-3FA91C.
            var reference = $"WHT-{createdAt:yyyyMMddHHmmss}-{Guid.NewGuid().ToString("N")[..6].ToUpperInvariant()}";
            var rows = sheet.Value.Rows.Cast<DataRow>().ToList();
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // A null from Text or Number for any of these three cells rejects the whole import
                // at the first such row. Rows already queued are never saved, because
                // SaveChangesAsync is not reached.
                if (row.Text("Beneficiary Name") is null || row.Number("Transaction Amount") is null || row.Number("WHT Amount") is null)
                {
                    // Sheet rows count from 1 and the first is the heading row.
                    return Errors.Common.Validation("WithholdingReturn.Row", $"Row {i + 2}: Beneficiary Name, Transaction Amount and WHT Amount are required.");
                }

                // All rows share the reference, agent, period, file path and createdAt.
                // TransactionDate becomes null when the cell text does not parse in the invariant
                // culture, and IsFinancial defaults to false when unset.
                await withholdingReturnRepository.AddAsync(new WithholdingReturn
                {
                    WhtTransReferenceNumber = reference,
                    TaxAgentUtin = taxAgentUtin,
                    TaxAgentName = agent is null ? null : $"{agent.FirstName} {agent.LastName}".Trim(),
                    TaxYear = parameters.TaxYear.ToString(),
                    MonthId = parameters.MonthId,
                    IsFinancial = parameters.IsFinancial ?? false,
                    BeneficiaryName = row.Text("Beneficiary Name"),
                    BeneficiaryTin = row.Text("Beneficiary TIN"),
                    TransactionNature = row.Text("Nature of Transaction"),
                    TransactionDate = DateTime.TryParse(row.Text("Transaction Date"), CultureInfo.InvariantCulture, out var date) ? date : null,
                    TransactionAmount = row.Number("Transaction Amount"),
                    WhtRate = row.Number("WHT Rate"),
                    WhtAmount = row.Number("WHT Amount"),
                    ReturnFilePath = savedPath,
                    ReturnFileName = Path.GetFileName(request.File.FileName),
                    IsDeleted = false,
                    CreatedAt = createdAt,
                    CreatedBy = userContext.Email
                });
            }

            // Attachments are stored under the same folder name, and their records are added
            // before the single save call that follows.
            unitOfWork.Set<EmployerSupportDoc>().AddRange(await SupportDocs.SaveAsync(fileStore, request.AttachedFiles, "withholding-returns", taxAgentUtin, parameters.TaxYear, ReturnTypes.Withholding, parameters.SupportDocName, userContext.Email, cancellationToken));
            await withholdingReturnRepository.SaveChangesAsync(cancellationToken);
            return new MessageClass { StatusId = 1, Message = $"{rows.Count} withholding return rows filed under {reference}.", Data = reference };
        }
        catch (Exception ex)
        {
            // Any exception, including one from the file store or the sheet reader, is logged with
            // the UTIN and reported only as a generic database error.
            logger.LogError(ex, "An error occurred while importing the withholding return of {TaxAgentUtin}", taxAgentUtin);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
