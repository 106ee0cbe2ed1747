/*
 * Requests the submitted annual returns for review for one tax year, given as text.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.GetAnnualReturn;

public record GetAllAnnualReviewReturnsListQuery(string taxYear) : IQuery<Response<IQueryable<AnnualReturnsSubmittedReview>>>;
