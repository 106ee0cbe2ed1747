/*
 * Imports a Form A return sheet, each row one employee's full-year pay, for a registered payer.
 * After checking the file, year, UTIN and stage and finding the payer's user record, it stores the
 * upload, reads it against the Form A template and rejects it if any amount cell holds text that
 * is not a number. Every row is staged into EmployerFormAReturnsTemp under a new batch id; at
 * stage 2 each row also becomes an EmployerFormAReturns line with computed tax, and supporting
 * documents are stored. A single save writes all of it.
 */
using System.Data;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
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

internal sealed class ImportFormAReturnCommandHandler(IUnitOfWork unitOfWork, IExcelUtility excelUtility, IFileStore fileStore,
    IUserContext userContext, IOptions<AppSettings> appSettings, ILogger<ImportFormAReturnCommandHandler> logger)
    : ICommandHandler<ImportFormAReturnCommand, MessageClass>
{
    // Stage 1 checks and stages the sheet for review; stage 2 files it.
    private const int FilingStage = 2;
    private static readonly string[] AmountHeadings = ["BasicSalary", "HousingAllowance", "TransportAllowance", "OtherAllowances", "TotalIncome", "PensionRelief", "NHFRelief", "NHISRelief"];

    /// <summary>
    /// Any exception, from the query, file store, sheet reader or save, is logged and returned as a
    /// database error with an empty code.
    /// </summary>
    public async Task<ErrorOr<MessageClass>> Handle(ImportFormAReturnCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // An agent files only under its own UTIN; staff file for the payer named in the parameters.
            var taxAgentUtin = string.IsNullOrEmpty(userContext.Utin) ? request.PayerUTin : userContext.Utin;
            // An empty upload counts as missing.
            if (request.File is null || request.File.Length == 0)
            {
                return Errors.Common.Validation("FormA.File", "Kindly attach the Form A return sheet.");
            }
            if (request.TaxYear is null || string.IsNullOrEmpty(taxAgentUtin))
            {
                return Errors.Common.Validation("FormA.Parameters", "Tax year and payer UTIN are required.");
            }
            // A null stage fails this pattern as well.
            if (request.ProcessingStage is not (1 or FilingStage))
            {
                return Errors.Common.Validation("FormA.ProcessingStage", "Processing stage must be 1 (check) or 2 (file).");
            }

            // Unlike the annual import, the payer must be registered; its name is copied onto
            // every filed line.
            var agent = await unitOfWork.Set<User>().FirstOrDefaultAsync(x => x.PayerUtin == taxAgentUtin, cancellationToken);
            if (agent is null)
            {
                return Errors.Common.NotFound("FormA.TaxAgent", $"No payer is registered with UTIN {taxAgentUtin}.");
            }

            var savedPath = await fileStore.SaveAsync(request.File, "FormAReturns", cancellationToken);
            var sheet = ExcelImport.ReadChecked(excelUtility, savedPath, appSettings.Value.FormAReturnsTemplateName);
            if (sheet.IsError)
            {
                return sheet.Errors;
            }

            var rows = sheet.Value.Rows.Cast<DataRow>().ToList();
            // Every row is checked before anything is staged, so one bad cell rejects the whole
            // sheet; index 0 is reported as Row 2.
            for (var i = 0; i < rows.Count; i++)
            {
                // A cell whose Text is null passes; one with text that Number cannot read is
                // reported with its heading and raw value.
                var wrong = AmountHeadings.FirstOrDefault(h => rows[i].Text(h) is not null && rows[i].Number(h) is null);
                if (wrong is not null)
                {
                    return Errors.Common.Validation("FormA.Amount", $"Row {i + 2}: {wrong} '{rows[i].Text(wrong)}' is not a number.");
                }
            }

            var batchId = Guid.NewGuid().ToString("N");
            // Blank amounts stay null here; FileLine decides how blanks count.
            var staged = rows.Select(row => new EmployerFormAReturnsTemp
            {
                BatchId = batchId,
                TaxAgentUtin = taxAgentUtin,
                TaxYear = request.TaxYear,
                Surname = row.Text("Surname"),
                Othernames = row.Text("Othernames"),
                ClassOfEmployee = row.Text("ClassOfEmployee"),
                StaffId = row.Text("StaffId"),
                TaxPayerUtin = row.Text("TaxPayerUtin"),
                BasicSalary = row.Number("BasicSalary"),
                HousingAllowance = row.Number("HousingAllowance"),
                TransportAllowance = row.Number("TransportAllowance"),
                OtherAllowances = row.Number("OtherAllowances"),
                TotalIncome = row.Number("TotalIncome"),
                PensionRelief = row.Number("PensionRelief"),
                NHFRelief = row.Number("NHFRelief"),
                NHISRelief = row.Number("NHISRelief"),
                WorkedOn = false,
                CreatedBy = userContext.Email
            }).ToList();
            // Staged rows are added at both stages, so a filing call also leaves a temp copy.
            unitOfWork.Set<EmployerFormAReturnsTemp>().AddRange(staged);

            var filed = request.ProcessingStage == FilingStage;
            if (filed)
            {
                // One time for the whole upload: the Form A list groups a return's lines by it.
                var createdAt = DateTime.UtcNow;
                var agentName = $"{agent.FirstName} {agent.LastName}".Trim();
                // No header record is created for Form A, so each line carries the upload's path
                // and name and the payer's name.
                unitOfWork.Set<EmployerFormAReturns>().AddRange(staged.Select(line => FileLine(line, agentName, savedPath, request.File.FileName, createdAt)));
                // Documents are stored under FormAReturnDocs with no document name and no header
                // id.
                unitOfWork.Set<EmployerSupportDoc>().AddRange(await SupportDocs.SaveAsync(fileStore, request.AttachedFiles, "FormAReturnDocs", taxAgentUtin, request.TaxYear, ReturnTypes.FormAReturns, null, userContext.Email, cancellationToken));
            }

            // The only save, so staged rows, filed lines and documents are written together, and a
            // validation failure above leaves the database untouched.
            await unitOfWork.SaveChangesAsync(cancellationToken);
            // Data reports the batch id, the row count and whether the rows were filed.
            return new MessageClass
            {
                StatusId = 1,
                Message = filed ? $"{staged.Count} Form A return line(s) filed for {request.TaxYear}." : $"{staged.Count} Form A return line(s) checked and staged.",
                Data = new { BatchId = batchId, Count = staged.Count, Filed = filed }
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while importing Form A returns for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }

    // A Form A line declares a full year's income, so the tax covers twelve months.
    private static EmployerFormAReturns FileLine(EmployerFormAReturnsTemp line, string agentName, string filePath, string fileName, DateTime createdAt)
    {
        // A blank TotalIncome is rebuilt from the four pay parts, each blank counted as 0: basic
        // 600,000, housing 300,000 and transport 100,000 give 1,000,000, so TotalMonthlyIncome is
        // 83,333.33.
        var totalIncome = line.TotalIncome ?? (line.BasicSalary ?? 0) + (line.HousingAllowance ?? 0) + (line.TransportAllowance ?? 0) + (line.OtherAllowances ?? 0);
        // Pension, NHF and NHIS reliefs are summed with blanks as 0 and passed to Compute with 12
        // months.
        var listedReliefs = (line.PensionRelief ?? 0) + (line.NHFRelief ?? 0) + (line.NHISRelief ?? 0);
        var tax = PersonalIncomeTax.Compute(totalIncome, listedReliefs, 12);
        // TaxYear.Value is set because Handle required a year; the dates span that whole calendar
        // year, Reliefs and TaxPayable come straight from Compute, and the double fields copy the
        // income and monthly tax.
        return new EmployerFormAReturns
        {
            Surname = line.Surname,
            Othernames = line.Othernames,
            ClassOfEmployee = line.ClassOfEmployee,
            StaffId = line.StaffId,
            TaxPayerUtin = line.TaxPayerUtin,
            StartMonthDate = new DateTime(line.TaxYear.Value, 1, 1),
            EndMonthDate = new DateTime(line.TaxYear.Value, 12, 31),
            Months = 12,
            BasicSalary = line.BasicSalary,
            HousingAllowance = line.HousingAllowance,
            TransportAllowance = line.TransportAllowance,
            OtherAllowances = line.OtherAllowances,
            TotalIncome = totalIncome,
            ActualTotalIncome = (double)totalIncome,
            TotalMonthlyIncome = (double)Math.Round(totalIncome / 12, 2),
            TotalMonthlyTaxPayable = (double)tax.MonthlyTax,
            PensionRelief = line.PensionRelief,
            NHFRelief = line.NHFRelief,
            NHISRelief = line.NHISRelief,
            Reliefs = tax.TotalRelief,
            TaxPayable = tax.TaxPayable,
            TaxAgentUtin = line.TaxAgentUtin,
            TaxAgentName = agentName,
            Year = line.TaxYear.Value.ToString(),
            ReturnFilePath = filePath,
            ReturnFileName = fileName,
            UploadMode = "Excel",
            ReturnType = (int)ReturnTypes.FormAReturns,
            WorkedOn = false,
            IsDeleted = false,
            CreatedAt = createdAt,
            CreatedBy = line.CreatedBy
        };
    }
}
