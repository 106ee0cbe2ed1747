/*
 * Four download requests, each an int id that its own handler matches against a different table's
 * key.
 */
using Application.Abstractions.Messaging;
using Application.Models;

namespace Application.Handlers.Queries.GetDownloadAnnualForTaxmart;

public record GetDownloadAnnualReturnsQuery(int Id) : IQuery<DownloadFileResponse>;

public record GetDownloadAnnualDocReturnsQuery(int Id) : IQuery<DownloadFileResponse>;

public record GetDownloadAnnualFormAReturnsQuery(int Id) : IQuery<DownloadFileResponse>;

/// <summary>
/// Matched against EmployerMonthlyReturnsId.
/// </summary>
public record GetDownloadAnnualMonthlyReturnsQuery(int Id) : IQuery<DownloadFileResponse>;
