/*
 * Builds a CSV download of one annual return. The handler first loads the return header by Id.
 * When the user context carries a UTIN, it only accepts a header whose agent UTIN matches. It then
 * loads that header's undeleted lines in Id order and writes one comma-joined row per line under a
 * fixed heading row. Number fields are written with the invariant culture, the bytes are UTF-8,
 * and the file name is built from the header's agent UTIN and tax year. A missing header gives
 * NotFound, and any exception is logged and returned as a database error.
 */
using System.Globalization;
using System.Text;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDownloadAnnualReturnsSubmitted;

internal sealed class GetDownloadAnnualReturnsSubmittedTaxSmartQueryHandler(
    IEmployerReturnRepository employerReturnRepository,
    IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
    IUserContext userContext,
    ILogger<GetDownloadAnnualReturnsSubmittedTaxSmartQueryHandler> logger) : IQueryHandler<GetDownloadAnnualReturnsSubmittedTaxSmartQuery, DownloadFileContent>
{
    /// <summary>
    /// These 22 headings must stay in the same order as the values array built for each line below.
    /// Adding or moving a column means changing both lists at the same position, or the values will
    /// sit under the wrong headings.
    /// </summary>
    private static readonly string[] Headings =
    [
        "TaxAgentUtin", "TaxAgentReferenceNumber", "TaxYear", "Surname", "Othernames", "StaffId", "TaxPayerUtin", "Months", "ClassOfEmployee",
        "TotalIncome", "BasicSalary", "HousingAllowance", "TransportAllowance", "OtherAllowances", "PensionContribution", "NHF",
        "Reliefs", "TaxPayable", "TaxDeducted", "TaxRemitted", "NetTax", "JRBTin"
    ];

    public async Task<ErrorOr<DownloadFileContent>> Handle(GetDownloadAnnualReturnsSubmittedTaxSmartQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var ownUtin = userContext.Utin;
            // An empty UTIN in the user context skips the agent check, so any undeleted return
            // with this Id matches. An agent's UTIN limits the match to that agent's own returns.
            // Another agent's return therefore gives the same NotFound as an Id that does not
            // exist.
            var header = await employerReturnRepository
                .Get(x => x.Id == request.Id && x.IsDeleted == false && (string.IsNullOrEmpty(ownUtin) || x.TaxAgentUtin == ownUtin))
                .AsNoTracking()
                .FirstOrDefaultAsync(cancellationToken);
            if (header is null)
            {
                return Errors.Common.NotFound("AnnualReturn", $"Annual return {request.Id} not found.");
            }

            // Lines are read in Id order, so rows come out in a stable order between downloads. A
            // return with no lines gives a file with only the heading row.
            var lines = await employerAnnualReturnsRepository.Get(x => x.EmployerReturnsId == header.Id && x.IsDeleted == false)
                .OrderBy(x => x.Id).AsNoTracking().ToListAsync(cancellationToken);
            // The heading row is joined with plain commas, while data rows go through Csv.Line.
            var csv = new StringBuilder().AppendLine(string.Join(",", Headings));
            foreach (var x in lines)
            {
                string[] values =
                [
                    x.TaxAgentUtin, x.TaxAgentReferenceNumber, Text(x.TaxYear), x.Surname, x.Othernames, x.StaffId, x.TaxPayerUtin, x.Months, x.ClassOfEmployee,
                    Text(x.TotalIncome), Text(x.BasicSalary), Text(x.HousingAllowance), Text(x.TransportAllowance), Text(x.OtherAllowances),
                    Text(x.PensionContribution), Text(x.NHF), Text(x.Reliefs), Text(x.TaxPayable), Text(x.TaxDeducted), Text(x.TaxRemitted),
                    Text(x.NetTax), x.JRBTin
                ];
                csv.AppendLine(Csv.Line(values));
            }

            return new DownloadFileContent
            {
                Content = Encoding.UTF8.GetBytes(csv.ToString()),
                ContentType = "text/csv",
                FileName = $"AnnualReturn_{header.TaxAgentUtin}_{header.TaxYear}.csv"
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while writing annual return {Id} for TaxSmart", request.Id);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }

    /// <summary>
    /// Formats any number or other IFormattable value with the invariant culture. For example, a
    /// decimal 1234.5 becomes "1234.5" even on a server whose culture uses a comma as the decimal
    /// mark. A null nullable value gives null.
    /// </summary>
    private static string Text(IFormattable value) => value?.ToString(null, CultureInfo.InvariantCulture);
}
