/*
 * Query record carrying a tax year text and expecting annual return submission rows for review.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.AnnualReturnsSubmittedLate;

public record GetAnnualReturnsSubmittedLateQuery(string taxYear) : IQuery<Response<IQueryable<AnnualReturnsSubmittedReviewDto>>>;
