/*
 * Names an uploaded sheet by its string reference number.
 */
using Application.Abstractions.Messaging;
using Application.Models;

namespace Application.Handlers.Queries.GetDownloadAnnualForVelvitro;

public record GetDownloadWithholdingReturnsQuery(string Id) : IQuery<DownloadFileResponse>;
