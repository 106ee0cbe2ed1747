/*
 * Requests a CSV export of submitted employer data forms; a null TaxYear exports every year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Commands.ExportDataForm;

public class ExportDataFormCommand : ICommand<Response<ExportedFileDto>>
{
    public int? TaxYear { get; set; }
}
