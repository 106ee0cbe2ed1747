/*
 * Query message naming an employer return and tax year, answered with an annual-details response.
 */
using Application.Abstractions.Messaging;
using Application.Models.EmployerReturn;

namespace Application.Handlers.Queries.AnnualReturnDetail
{
    public class GetAnnualReturnDetailQuery : IQuery<EmployerReturnsAnnualDetailsResponseDto>
    {
        /// <summary>
        /// Both filters are nullable, so a caller may leave either unset.
        /// </summary>
        public long? EmployerReturnsId { get; set; }
        public int? TaxYear { get; set; }
    }
}
