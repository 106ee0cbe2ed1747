/*
 * Command carrying an uploaded withholding return sheet, any attached files, and the selected
 * payer, year and month parameters.
 */
using Application.Abstractions.Messaging;
using Application.Models;
using Microsoft.AspNetCore.Http;
using SharedKernel;

namespace Application.Handlers.Commands.WithholdingReturns;

public class ImportWithHoldingReturnCommand : ICommand<MessageClass>
{
    public IFormFile File { get; set; }
    public IFormFileCollection AttachedFiles { get; set; }
    public SelectedReturnParametersDto ReturnsProperty { get; set; }
}
