/*
 * Files an employer's monthly return from an uploaded spreadsheet. Handle resolves the agent UTIN,
 * checks the year, file and month, and refuses a month already filed. It stores the upload, reads
 * it against the configured template, and stages every row as EmployerMonthlyReturnsTemp under a
 * new batch id. Stage 1 stops after saving those rows. Any other stage finds or creates the year's
 * monthly fiscal period, computes tax for each staff line, and saves the return header with its
 * support documents and a summary. The detail lines follow in a second save because they need the
 * header's id. Any exception is logged and returned as a database error.
 */
using System.Data;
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

namespace Application.Handlers.Commands.ImportMonthlyReturns;

internal sealed class ImportMonthlyReturnsCommandHandler(IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository, IUnitOfWork unitOfWork, IUserContext userContext,
    IFileStore fileStore, IExcelUtility excelUtility, IOptions<AppSettings> appSettings, ILogger<ImportMonthlyReturnsCommandHandler> logger)
    : ICommandHandler<ImportMonthlyReturnsCommand, MessageClass>
{
    /// <summary>
    /// The sheet and the supporting documents are both stored under this folder.
    /// </summary>
    private const string UploadFolder = "MonthlyReturns";

    public async Task<ErrorOr<MessageClass>> Handle(ImportMonthlyReturnsCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // MonthlyReturnLookup resolves the UTIN from the user and the request; an empty result
            // ends the import before anything is read or stored.
            var taxAgentUtin = MonthlyReturnLookup.AgentUtin(userContext, request.PayerUtin);
            if (string.IsNullOrEmpty(taxAgentUtin))
            {
                return Errors.Common.Validation("PayerUtin", "Payer UTIN is required.");
            }

            if (request.TaxYear is not int taxYear)
            {
                return Errors.Common.Validation("TaxYear", "Tax year is required.");
            }

            if (request.File is null)
            {
                return Errors.Common.Validation("File", "Kindly attach the monthly return sheet.");
            }

            // A null or unknown MonthId finds no row and is rejected here, so month is set for the
            // rest of the method.
            var month = await unitOfWork.Set<Months>().FirstOrDefaultAsync(m => m.MonthId == request.MonthId, cancellationToken);
            if (month is null)
            {
                return Errors.Common.Validation("MonthId", "Select the month (1 to 12) of the return.");
            }

            // Only returns not marked deleted block a new filing for the same agent, year and
            // month.
            if (await employerMonthlyReturnsRepository.Get(x => x.TaxAgentUtin == taxAgentUtin && x.TaxYear == taxYear && x.MonthId == month.MonthId && x.IsDeleted == false).AnyAsync(cancellationToken))
            {
                return Errors.Common.Conflict("MonthlyReturn", $"The {month.MonthName} {taxYear} monthly return of {taxAgentUtin} is already filed.");
            }

            // The upload is stored before it is read, since ReadChecked works from the stored
            // path; a sheet rejected below stays in the store.
            var filePath = await fileStore.SaveAsync(request.File, UploadFolder, cancellationToken);
            var sheet = ExcelImport.ReadChecked(excelUtility, filePath, appSettings.Value.MonthlyScheduleTemplateName);
            if (sheet.IsError)
            {
                return sheet.Errors;
            }

            var rows = sheet.Value.Rows.Cast<DataRow>().ToList();
            // Only the first row without a numeric TotalMonthIncome is reported. Its zero-based
            // index plus 2 gives the sheet row after the heading, so index 0 is reported as Row 2.
            // TotalDeductions and TaxDeducted may stay null.
            var badRow = rows.FindIndex(r => r.Number("TotalMonthIncome") is null);
            if (badRow >= 0)
            {
                return Errors.Common.Validation("Upload.Row", $"Row {badRow + 2}: TotalMonthIncome must be a number.");
            }

            // One 32-character id ties together the staged rows, the detail lines, the return
            // header and the summary, and it is what stage 1 hands back.
            var batchId = Guid.NewGuid().ToString("N");
            var createdBy = userContext.Email;
            var staged = rows.Select(row => new EmployerMonthlyReturnsTemp
            {
                BatchId = batchId,
                TaxAgentUtin = taxAgentUtin,
                TaxYear = taxYear,
                CreatedBy = createdBy,
                ClassOfEmployee = row.Text("ClassOfEmployee"),
                Surname = row.Text("Surname"),
                Othernames = row.Text("Othernames"),
                StaffId = row.Text("StaffId"),
                TaxPayerUtin = row.Text("TaxPayerUtin"),
                Designation = row.Text("Designation"),
                StaffLocation = row.Text("StaffLocation"),
                SubsidiaryCompany = row.Text("SubsidiaryCompany"),
                TotalMonthIncome = row.Number("TotalMonthIncome"),
                TotalDeductions = row.Number("TotalDeductions"),
                TaxDeducted = row.Number("TaxDeducted")
            }).ToList();
            // Staged rows are added on every stage; beyond stage 1 they are written by the later
            // saves together with the filed return.
            unitOfWork.Set<EmployerMonthlyReturnsTemp>().AddRange(staged);

            // Stage 1 only stages the rows, so they can be reviewed by their batch id before filing.
            if (request.processingStage == 1)
            {
                await unitOfWork.SaveChangesAsync(cancellationToken);
                return new MessageClass { StatusId = 1, Message = $"{staged.Count} rows staged for review.", Data = batchId };
            }

            // There is one monthly period per year. A missing one is created for 1 January to 31
            // December and saved at once, so period.Id is set before the lines copy it into
            // PeriodId.
            var period = await unitOfWork.Set<FiscalPeriod>().FirstOrDefaultAsync(p => p.Year == taxYear && p.TransType == nameof(ReturnTypes.Monthly), cancellationToken);
            if (period is null)
            {
                period = new FiscalPeriod { PeriodName = $"{taxYear}", Year = taxYear, TransType = nameof(ReturnTypes.Monthly), StartDate = new DateTime(taxYear, 1, 1), EndDate = new DateTime(taxYear, 12, 31), IsActive = true };
                unitOfWork.Set<FiscalPeriod>().Add(period);
                await unitOfWork.SaveChangesAsync(cancellationToken);
            }

            // The agent may be missing; its reference number and name then stay null, and
            // ContactMail falls back to the uploader's email.
            var agent = await unitOfWork.Set<User>().FirstOrDefaultAsync(u => u.PayerUtin == taxAgentUtin, cancellationToken);
            var now = DateTime.UtcNow;
            var periodValue = $"{month.MonthName} {taxYear}";
            var details = staged.Select(line =>
            {
                // The one tax rule works on yearly figures: the month's income and deductions times twelve, for one month.
                var tax = PersonalIncomeTax.Compute((line.TotalMonthIncome ?? 0) * 12, (line.TotalDeductions ?? 0) * 12, 1);
                // Reliefs are brought back to one month, e.g. a TotalRelief of 300,000 becomes
                // 25,000.00. NetTax subtracts the tax already deducted, a missing value counting
                // as 0, and turns negative when more was deducted than computed.
                return new EmployerMonthlyReturnDetails
                {
                    TaxAgentUtin = taxAgentUtin,
                    TaxAgentReferenceNumber = agent?.TaxAgentReferenceNo,
                    Surname = line.Surname,
                    Othernames = line.Othernames,
                    StaffId = line.StaffId,
                    TaxPayerUtin = line.TaxPayerUtin,
                    Designation = line.Designation,
                    ClassOfEmployee = line.ClassOfEmployee,
                    StaffLocation = line.StaffLocation,
                    SubsidiaryCompany = line.SubsidiaryCompany,
                    TotalMonthIncome = line.TotalMonthIncome,
                    TotalDeductions = line.TotalDeductions,
                    TaxDeducted = line.TaxDeducted,
                    Reliefs = Math.Round(tax.TotalRelief / 12, 2),
                    TaxPayable = tax.TaxPayable,
                    NetTax = tax.TaxPayable - (line.TaxDeducted ?? 0),
                    PeriodValue = periodValue,
                    MonthId = month.MonthId,
                    TaxYear = taxYear,
                    PeriodId = period.Id,
                    FiscalPeriod = period,
                    CreatedBy = createdBy,
                    CreatedOn = now,
                    BatchId = batchId,
                    UploadMode = "Upload",
                    ReturnType = (int)ReturnTypes.Monthly,
                    IsDeleted = false
                };
            }).ToList();

            // The totals add up the detail lines, missing values counting as 0; Path.GetFileName
            // keeps only the file name part of the client's upload name.
            var monthlyReturn = new EmployerMonthlyReturns
            {
                TaxAgentUtin = taxAgentUtin,
                TaxAgentReferenceNumber = agent?.TaxAgentReferenceNo,
                TaxAgentName = agent is null ? null : $"{agent.FirstName} {agent.LastName}".Trim(),
                TaxYear = taxYear,
                PeriodValue = periodValue,
                MonthId = month.MonthId,
                PeriodId = period.Id,
                FiscalPeriod = period,
                UploadMode = "Upload",
                ReturnFilePath = filePath,
                ReturnFileName = Path.GetFileName(request.File.FileName),
                TotalIncome = details.Sum(d => d.TotalMonthIncome ?? 0),
                TotalTaxDeducted = details.Sum(d => d.TaxDeducted ?? 0),
                TaxComputed = details.Sum(d => d.TaxPayable ?? 0),
                ReturnType = (int)ReturnTypes.Monthly,
                BatchId = batchId,
                CreatedBy = createdBy,
                CreatedOn = now,
                IsDeleted = false,
                ContactMail = agent?.Email ?? createdBy
            };

            monthlyReturn.EmployerSupportDocs.AddRange(await SupportDocs.SaveAsync(fileStore, request.AttachedFiles, UploadFolder, taxAgentUtin, taxYear, ReturnTypes.Monthly, null, createdBy, cancellationToken));

            await employerMonthlyReturnsRepository.AddAsync(monthlyReturn);
            // The summary records the tax deducted, not the tax computed, as its Amount, with the
            // staff count and the batch id as its reference.
            unitOfWork.Set<EmployerMonthlyReturnSummary>().Add(new EmployerMonthlyReturnSummary
            {
                TaxAgentUtin = taxAgentUtin,
                TaxAgentReferenceNumber = agent?.TaxAgentReferenceNo,
                ReferenceNo = batchId,
                Amount = monthlyReturn.TotalTaxDeducted,
                StaffCount = details.Count,
                Narration = $"{month.MonthName}, {taxYear} Monthly Return.",
                TaxYear = taxYear,
                PeriodId = period.Id,
                FiscalPeriod = period,
                MonthId = month.MonthId,
                UploadMode = "Upload",
                CreatedBy = createdBy,
                CreatedOn = now,
                IsDeleted = false
            });
            await unitOfWork.SaveChangesAsync(cancellationToken);

            // The lines carry the return's id but no navigation to it, so they are added once the id exists.
            details.ForEach(d => d.EmployerMonthlyReturnsId = monthlyReturn.EmployerMonthlyReturnsId);
            unitOfWork.Set<EmployerMonthlyReturnDetails>().AddRange(details);
            // When this second save throws, the header and summary written by the first save stay
            // stored, and the catch reports the whole import as failed.
            await unitOfWork.SaveChangesAsync(cancellationToken);

            return new MessageClass
            {
                StatusId = 1,
                Message = $"{periodValue} monthly return filed with {details.Count} staff.",
                Data = new { monthlyReturn.EmployerMonthlyReturnsId, BatchId = batchId, StaffCount = details.Count, monthlyReturn.TotalIncome, monthlyReturn.TotalTaxDeducted, monthlyReturn.TaxComputed }
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while importing the monthly return of {PayerUtin} for Tax Year: {TaxYear}", request.PayerUtin, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
