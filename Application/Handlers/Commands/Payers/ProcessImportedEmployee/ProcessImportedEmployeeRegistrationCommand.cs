/*
 * Carries the uploaded spreadsheet of staff to register under the signed-in employer.
 */
using Application.Abstractions.Messaging;
using Microsoft.AspNetCore.Http;
using SharedKernel;

namespace Application.Handlers.Commands.Payers.ProcessImportedEmployee;

public class ProcessImportedEmployeeRegistrationCommand : ICommand<MessageClass>
{
    public IFormFile File { get; set; }
}
