/*
 * Asks for one tax year's annual returns, with the year given as text; a blank year means the
 * previous year.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.GetAnnualReview;

public record GetAnnualReviewQuery(string taxYear) : IQuery<Response<IQueryable<EmployerFormAReturnsDto>>>;
