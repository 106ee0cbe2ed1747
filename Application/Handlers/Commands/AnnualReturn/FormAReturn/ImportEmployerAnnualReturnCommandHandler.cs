/*
 * Imports an employer's annual return from an Excel sheet in two stages. Every call checks its
 * inputs, stores the upload, reads it against the configured template and writes each row into
 * EmployerAnnualReturnsTemp under a fresh batch id; stage 1 stops there and returns that id. Stage
 * 2 also refuses a year that already has an undeleted annual return, then creates an
 * EmployerReturns header, computes tax for each staged row into an EmployerAnnualReturns line and
 * stores supporting documents against the header.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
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

namespace Application.Handlers.Commands.AnnualReturn.FormAReturn;

internal sealed class ImportEmployerAnnualReturnCommandHandler(
    IUnitOfWork unitOfWork,
    IEmployerReturnRepository employerReturnRepository,
    IExcelUtility excelUtility,
    IFileStore fileStore,
    IUserContext userContext,
    IOptions<AppSettings> appSettings,
    ILogger<ImportEmployerAnnualReturnCommandHandler> logger) : ICommandHandler<ImportEmployerAnnualReturnCommand, MessageClass>
{
    // Stage 1 checks the sheet and stages its rows; the final stage also files them as the return.
    private const int StagingStage = 1;
    private const int FinalStage = 2;

    /// <summary>
    /// All work sits in one try, so any exception, including one from the file store or sheet
    /// reader, is logged and returned as a database error with an empty code.
    /// </summary>
    public async Task<ErrorOr<MessageClass>> Handle(ImportEmployerAnnualReturnCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // A null stage fails this pattern too, so the stage must be exactly 1 or 2.
            if (request.processingStage is not (StagingStage or FinalStage))
            {
                return Errors.Common.Validation("AnnualReturn.Stage", "Unknown processing stage.");
            }

            if (request.TaxYear is null)
            {
                return Errors.Common.Validation("AnnualReturn.TaxYear", "Tax year is required.");
            }

            if (request.File is null)
            {
                return Errors.Common.Validation("AnnualReturn.File", "Kindly attach the annual return sheet.");
            }

            // An admin has no UTIN of their own and files for the payer named in the header.
            var agentUtin = string.IsNullOrEmpty(userContext.Utin) ? request.PayerUtin : userContext.Utin;
            if (string.IsNullOrEmpty(agentUtin))
            {
                return Errors.Common.Validation("AnnualReturn.PayerUtin", "Payer UTIN is required.");
            }

            // Only stage 2 looks for an existing filing; a withdrawn return, marked deleted, does
            // not block a new one.
            if (request.processingStage == FinalStage && await employerReturnRepository.Get(x => x.TaxAgentUtin == agentUtin && x.TaxYear == request.TaxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false).AnyAsync(cancellationToken))
            {
                return Errors.Common.Conflict("AnnualReturn.Exists", $"An annual return for {request.TaxYear} is already filed.");
            }

            // The stored path feeds the sheet reader and later becomes the header's
            // ReturnFilePath.
            var savedPath = await fileStore.SaveAsync(request.File, "AnnualReturns", cancellationToken);
            var table = ExcelImport.ReadChecked(excelUtility, savedPath, appSettings.Value.AnnualReturnsTemplateName);
            if (table.IsError)
            {
                return table.Errors;
            }

            // One batch id, 32 hex digits without hyphens, ties the staged rows, the header and
            // the filed lines together.
            var batchId = Guid.NewGuid().ToString("N");
            var staged = new List<EmployerAnnualReturnsTemp>();
            foreach (System.Data.DataRow row in table.Value.Rows)
            {
                // TotalIncome is the only column that must be numeric; index 0 is reported as Row
                // 2, and the import stops before anything is written to the database.
                if (row.Number("TotalIncome") is null)
                {
                    return Errors.Common.Validation("AnnualReturn.TotalIncome", $"Row {table.Value.Rows.IndexOf(row) + 2}: TotalIncome must be a number.");
                }

                staged.Add(new EmployerAnnualReturnsTemp
                {
                    BatchId = batchId, TaxAgentUtin = agentUtin, TaxYear = request.TaxYear, CreatedBy = userContext.Email,
                    Surname = row.Text("Surname"), Othernames = row.Text("Othernames"), StaffId = row.Text("StaffId"),
                    TaxPayerUtin = row.Text("TaxPayerUtin"), Months = row.Text("Months"), ClassOfEmployee = row.Text("ClassOfEmployee"),
                    TotalIncome = row.Number("TotalIncome"), BasicSalary = row.Number("BasicSalary"), HousingAllowance = row.Number("HousingAllowance"),
                    TransportAllowance = row.Number("TransportAllowance"), OtherAllowances = row.Number("OtherAllowances"),
                    TaxDeducted = row.Number("TaxDeducted"), TaxRemitted = row.Number("TaxRemitted"),
                    PensionContribution = row.Number("PensionContribution"), NHF = row.Number("NHF"), JRBTin = row.Text("JRBTin")
                });
            }

            // Staged rows are saved at both stages, so a stage 2 call also leaves its own temp
            // copy.
            unitOfWork.Set<EmployerAnnualReturnsTemp>().AddRange(staged);
            await unitOfWork.SaveChangesAsync(cancellationToken);
            if (request.processingStage == StagingStage)
            {
                return new MessageClass { StatusId = 1, Message = $"{staged.Count} rows staged.", Data = batchId };
            }

            // The payer's user record is read without tracking and may be missing; then the header
            // name and each line's reference number stay null.
            var agent = await unitOfWork.Set<User>().AsNoTracking().FirstOrDefaultAsync(u => u.PayerUtin == agentUtin, cancellationToken);
            var lines = staged.Select(t => ToLine(t, agent?.TaxAgentReferenceNo)).ToList();
            // TotalAmount sums TaxDeducted over all lines, counting a blank as 0.
            var header = new EmployerReturns
            {
                TaxAgentUtin = agentUtin, TaxAgentName = agent is null ? null : $"{agent.FirstName} {agent.LastName}".Trim(),
                TaxYear = request.TaxYear, ReturnType = (int)ReturnTypes.Annual, BatchId = batchId, CreatedBy = userContext.Email,
                TotalAmount = lines.Sum(x => x.TaxDeducted ?? 0), ReturnFilePath = savedPath, ReturnFileName = request.File.FileName,
                IsReviewed = false, IsReviewLetterPrinted = false, WorkedOn = false, IsDeleted = false
            };
            await employerReturnRepository.AddAsync(header);
            // Saved on its own first so the header has its Id before lines and documents are
            // stamped with it.
            await unitOfWork.SaveChangesAsync(cancellationToken);

            lines.ForEach(x => x.EmployerReturnsId = header.Id);
            unitOfWork.Set<EmployerAnnualReturns>().AddRange(lines);
            var documents = await SupportDocs.SaveAsync(fileStore, request.AttachedFiles, "AnnualReturnDocs", agentUtin, request.TaxYear, ReturnTypes.Annual, request.SupportDocName, userContext.Email, cancellationToken);
            documents.ForEach(x => x.EmployerReturnsId = header.Id);
            unitOfWork.Set<EmployerSupportDoc>().AddRange(documents);

            // Lines and documents are written together in this last save; the staged rows and
            // header were saved by the two earlier calls.
            await unitOfWork.SaveChangesAsync(cancellationToken);
            return new MessageClass { StatusId = 1, Message = $"Annual return for {request.TaxYear} filed with {lines.Count} lines.", Data = header.Id };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error occurred while importing the annual return for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }

    /// <summary>
    /// Turns a staged row into a filed line with computed tax. A Months value from 1 to 12 is cut
    /// to its whole part, so 6.5 gives 6; text, 0 or 13 give 12. Income and reliefs are scaled to a
    /// year for PersonalIncomeTax.Compute and the computed relief is scaled back: for Months 6,
    /// TotalIncome 1,200,000 and pension plus NHF of 100,000, Compute receives 2,400,000, 200,000
    /// and 6, and a TotalRelief of 500,000 is stored as 250,000.
    /// </summary>
    private static EmployerAnnualReturns ToLine(EmployerAnnualReturnsTemp t, string agentReference)
    {
        // The sheet gives the income and reliefs of the months worked; the rule takes yearly figures.
        var months = (int)(decimal.TryParse(t.Months, out var m) && m is >= 1 and <= 12 ? m : 12);
        // TotalDeductions keeps this unscaled sum, with a blank pension or NHF counted as 0.
        var reliefs = (t.PensionContribution ?? 0) + (t.NHF ?? 0);
        // TotalIncome.Value cannot be null here because Handle stops on any row without a numeric
        // TotalIncome.
        var tax = PersonalIncomeTax.Compute(t.TotalIncome.Value * 12 / months, reliefs * 12 / months, months);
        // NetTax is the computed tax less TaxDeducted, so a line with more deducted than payable
        // gets a negative value.
        return new EmployerAnnualReturns
        {
            Surname = t.Surname, Othernames = t.Othernames, StaffId = t.StaffId, TaxPayerUtin = t.TaxPayerUtin, Months = t.Months,
            ClassOfEmployee = t.ClassOfEmployee, TotalIncome = t.TotalIncome, BasicSalary = t.BasicSalary, HousingAllowance = t.HousingAllowance,
            TransportAllowance = t.TransportAllowance, OtherAllowances = t.OtherAllowances, PensionContribution = t.PensionContribution,
            NHF = t.NHF, TaxDeducted = t.TaxDeducted, TaxRemitted = t.TaxRemitted, JRBTin = t.JRBTin,
            TotalDeductions = reliefs, Reliefs = Math.Round(tax.TotalRelief * months / 12, 2), TaxPayable = tax.TaxPayable,
            NetTax = tax.TaxPayable - (t.TaxDeducted ?? 0),
            TaxAgentUtin = t.TaxAgentUtin, TaxAgentReferenceNumber = agentReference, TaxYear = t.TaxYear, BatchId = t.BatchId,
            ReturnType = (int)ReturnTypes.Annual, UploadMode = "Upload", CreatedBy = t.CreatedBy,
            IsDeleted = false, IsApproved = false, WorkedOn = false
        };
    }
}
