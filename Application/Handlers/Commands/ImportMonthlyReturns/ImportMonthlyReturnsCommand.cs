/*
 * Carries an uploaded monthly return sheet, its supporting files, the tax year, month and payer
 * UTIN; a processingStage of 1 only stages the rows.
 */
using Application.Abstractions.Messaging;
using Microsoft.AspNetCore.Http;
using SharedKernel;

namespace Application.Handlers.Commands.ImportMonthlyReturns;

public class ImportMonthlyReturnsCommand : ICommand<MessageClass>
{
    public IFormFile File { get; set; }
    public IFormFileCollection AttachedFiles { get; set; }
    public int? TaxYear { get; set; }
    public int? processingStage { get; set; }
    public string PayerUtin { get; set; }
    public int? MonthId { get; set; }
}
