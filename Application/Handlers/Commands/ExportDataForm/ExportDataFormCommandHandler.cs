/*
 * Builds a CSV file of submitted employer data forms together with their directors. Handle loads
 * the matching forms untracked, sorted by tax year and then organization name. It writes the fixed
 * heading row and one row per form, and returns the UTF-8 bytes with a file name taken from the
 * year. An empty result becomes a not-found error, and any exception is logged and returned as a
 * database error.
 */
using System.Globalization;
using System.Text;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using Domain.Application.Entities.Employer;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.ExportDataForm;

internal sealed class ExportDataFormCommandHandler : ICommandHandler<ExportDataFormCommand, Response<ExportedFileDto>>
{
    /// <summary>
    /// The column order here must match the values array built for each form; adding a column means
    /// changing both.
    /// </summary>
    private static readonly string[] Headings =
    [
        "TaxYear", "OrganizationName", "OrganizationUtin", "OrganizationAddress", "EmailAddress", "BusinessTelephone",
        "NatureOfBusiness", "ContactPersonName", "ContactPersonPhone", "CEOName", "TaxConsultantInfo",
        "PAYERegistrationNo", "CACRegistrationNo", "Directors", "SubmittedOn"
    ];

    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ExportDataFormCommandHandler> _logger;

    public ExportDataFormCommandHandler(IUnitOfWork unitOfWork, ILogger<ExportDataFormCommandHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<ExportedFileDto>>> Handle(ExportDataFormCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Without a tax year every submitted form is exported.
            var forms = await _unitOfWork.Set<EmployerDataForm>()
                .Include(x => x.Directors)
                .Where(x => request.TaxYear == null || x.TaxYear == request.TaxYear)
                .OrderBy(x => x.TaxYear).ThenBy(x => x.OrganizationName)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // The message names the year, or reads "any year" when none was given, e.g. "No
            // employer data form was submitted for 2023."
            if (forms.Count == 0)
            {
                return Errors.Common.NotFound("EmployerDataForm.NotFound", $"No employer data form was submitted for {request.TaxYear?.ToString() ?? "any year"}.");
            }

            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", Headings));
            foreach (var form in forms)
            {
                // Fifteen values, one per heading. All directors share one column, joined by "; ".
                // The year and the submission time use the invariant culture, so the output does
                // not vary with the server locale.
                string[] values =
                [
                    form.TaxYear.ToString(CultureInfo.InvariantCulture), form.OrganizationName, form.OrganizationUtin, form.OrganizationAddress,
                    form.EmailAddress, form.BusinessTelephone, form.NatureOfBusiness, form.ContactPersonName, form.ContactPersonPhone,
                    form.CEOName, form.TaxConsultantInfo, form.PAYERegistrationNo, form.CACRegistrationNo,
                    string.Join("; ", form.Directors.Select(d => d.DirectorName)),
                    form.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                ];
                // Data rows go through Csv.Line, while the heading row is joined with plain
                // commas.
                csv.AppendLine(Csv.Line(values));
            }

            // For example EmployerDataForm_2023.csv, or EmployerDataForm_All.csv when no year was
            // given.
            var fileName = $"EmployerDataForm_{request.TaxYear?.ToString() ?? "All"}.csv";
            // Encoding.UTF8.GetBytes writes no byte order mark.
            return Response<ExportedFileDto>.Success(new ExportedFileDto { FileBytes = Encoding.UTF8.GetBytes(csv.ToString()), FileName = fileName });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while exporting the employer data forms for Tax Year: {TaxYear}", request.TaxYear);
            return Errors.Infrastructure.DatabaseError("EmployerDataForm.Export", "Failed to process request");
        }
    }
}
