/*
 * Asks for one annual return, found by its Id, to be downloaded as a CSV file.
 */
using Application.Abstractions.Messaging;
using Application.Models;

namespace Application.Handlers.Queries.GetDownloadAnnualReturnsSubmitted;

public record GetDownloadAnnualReturnsSubmittedTaxSmartQuery(long Id) : IQuery<DownloadFileContent>;
