/*
 * Asks for annual review lines by tax year and employer UTIN, each as optional text.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.DisplayAllReview;

public record GetDisplayAllReviewQuery(string taxYear, string taxAgentUtin) : IQuery<Response<IQueryable<EmployerAnnualReturnsResponseDto>>>;
