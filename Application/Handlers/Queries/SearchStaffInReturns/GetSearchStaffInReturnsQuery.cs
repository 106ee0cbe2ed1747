/*
 * Asks for the staff lines in a tax agent's filed annual returns, optionally for one tax year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.SearchStaffInReturns;

public record GetSearchStaffInReturnsQuery(string taxAgentUtin, int? taxYear) : IQuery<Response<IQueryable<EmployerAnnualReturnsResponseDto>>>;
