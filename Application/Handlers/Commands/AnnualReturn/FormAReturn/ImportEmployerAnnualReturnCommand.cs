/*
 * Carries the uploads for the two sheet imports: the sheet, any supporting files, the tax year,
 * the processing stage and the payer UTIN, used when the caller has none; only the annual-return
 * command names its supporting documents.
 */
using Application.Abstractions.Messaging;
using Microsoft.AspNetCore.Http;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.FormAReturn;

public class ImportEmployerAnnualReturnCommand : ICommand<MessageClass>
{
    public IFormFile File { get; set; }
    public IFormFileCollection AttachedFiles { get; set; }
    public int? TaxYear { get; set; }
    public string SupportDocName { get; set; }
    public int? processingStage { get; set; }
    public string PayerUtin { get; set; }
}

public class ImportFormAReturnCommand : ICommand<MessageClass>
{
    public IFormFile File { get; set; }
    public IFormFileCollection AttachedFiles { get; set; }
    public int? TaxYear { get; set; }
    public int? ProcessingStage { get; set; }
    public string PayerUTin { get; set; }
}
