/*
 * Query with no input that asks for annual return totals grouped by tax year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.AnnualReturnsSummary;

public record GetAllAnnualReturnsSummaryQuery : IQuery<Response<IQueryable<AnnualReturnsSummaryDto>>>;
