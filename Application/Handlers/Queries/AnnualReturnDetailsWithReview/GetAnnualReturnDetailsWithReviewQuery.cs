/*
 * Declares the annual-return query, whose only input is a nullable tax year that the handler
 * compares against each row's TaxYear.
 */
using Application.Abstractions.Messaging;
using Application.Models.EmployerReturn;
using ErrorOr;

namespace Application.Handlers.Queries.AnnualReturnDetailsWithReview
{
  public class GetAnnualReturnDetailsWithReviewQuery : IQuery<Helper.Response<IQueryable<EmployerAnnualReturnsResponseDto>>>
  {
        public int? taxYear { get; set; }
    }
}
