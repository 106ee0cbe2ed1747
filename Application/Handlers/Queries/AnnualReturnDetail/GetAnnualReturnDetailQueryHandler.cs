/*
 * Builds the annual return detail view for the signed-in tax agent, whose UTIN from the user
 * context scopes every query. Handle loads the requested annual return, the agent's non-deleted
 * annual support documents for the tax year, the year's total of annual return amounts and a
 * summary of one monthly return group, then packs them into one response DTO. Any exception along
 * the way is logged and turned into a database error result rather than rethrown.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Dapper;
using Application.Helper;
using Application.Models.EmployerReturn;
using Domain.Application.Entities;
using Domain.Enums;
using ErrorOr;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Handlers.Queries.AnnualReturnDetail
{
    internal class GetAnnualReturnDetailQueryHandler
        : IQueryHandler<GetAnnualReturnDetailQuery, EmployerReturnsAnnualDetailsResponseDto>
    {
        private readonly ILogger<GetAnnualReturnDetailQueryHandler> _logger;
        /// <summary>
        /// Supplies the UTIN that each query below filters on, limiting results to the current tax
        /// agent's records.
        /// </summary>
        private readonly IUserContext _userContext;
        private readonly IEmployerSupportRepository _employerSupportRepository;
        private readonly IEmployerMonthlyReturnsRepository _employerMonthlyReturnsRepository;
        private readonly IUserRespository _userRepository;
        private readonly IDapperFactory _dapperFactory;
        private readonly AppSettings _appSettings;
        private readonly IEmployerReturnRepository _employerReturnRepository;
       

        private readonly IHttpContextAccessor _httpContextAccessor;
        public GetAnnualReturnDetailQueryHandler(
            IHttpContextAccessor httpContextAccessor,
            ILogger<GetAnnualReturnDetailQueryHandler> logger,
            IUserContext userContext,
            IEmployerReturnRepository employerReturnRepository,
             IEmployerSupportRepository employerSupportRepository,
             IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository,
             IUserRespository userRepository,
             IDapperFactory dapperFactory,
             IOptions<AppSettings> appSettings)
        {
            _logger = logger;
            _userContext = userContext;
            _employerSupportRepository = employerSupportRepository;
            _employerMonthlyReturnsRepository= employerMonthlyReturnsRepository;
            _userRepository = userRepository;
            _dapperFactory = dapperFactory;
            // The options Value is read once here and kept for the handler's lifetime.
            _appSettings = appSettings.Value;
            _employerReturnRepository = employerReturnRepository;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<ErrorOr<EmployerReturnsAnnualDetailsResponseDto>> Handle(GetAnnualReturnDetailQuery request,
            CancellationToken cancellationToken)
        {
            try
            {
                    var returnObj = new EmployerReturnsAnnualDetailsResponseDto();
                 var taxAgentUtin= _userContext.Utin;

                // Matching on both Id and UTIN means an id belonging to another agent yields no
                // rows rather than that agent's return.
                var annualReturns = _employerReturnRepository
                    .Get(x => x.Id==request.EmployerReturnsId && x.TaxAgentUtin == taxAgentUtin);

            

                returnObj.AnnualReturnList = annualReturns.AsQueryable();
                // ReturnType holds an int, so the Annual enum member is cast for the comparison.
                returnObj.EmployerSupportDocList = _employerSupportRepository
                    .Get(x => x.TaxAgentUtin == taxAgentUtin && x.TaxYear == request.TaxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted==false);

                // The rows are already filtered to one UTIN, so grouping by UTIN gives at most one
                // group, whose TotalSum is the agent's summed TotalAmount for the tax year.
                var listSum = _employerReturnRepository.Get(
                    x => x.TaxYear == request.TaxYear  && x.IsDeleted == false && x.TaxAgentUtin == taxAgentUtin)
               
        .GroupBy(x => x.TaxAgentUtin)
        .Select(x => new 
        {
            TaxAgentUtin = x.Key,
            TotalSum = x.Sum(x => x.TotalAmount)
        }).Distinct();

                // When no rows match, FirstOrDefault yields null and Convert.ToDecimal turns it
                // into 0, so the amount reads "0.00"; otherwise, for example, 1234567.5 becomes
                // "1,234,567.50" under the invariant culture.
                returnObj.AnnualAmount = (Convert.ToDecimal(listSum?.FirstOrDefault()?.TotalSum, CultureInfo.InvariantCulture)).ToString("N", CultureInfo.InvariantCulture);

                // TotalTaxDeducted is part of the group key, so rows in one period with different
                // deducted amounts form separate groups, and each group's sum equals that amount
                // times its row count.
                var monthlyGroups = _employerMonthlyReturnsRepository
                  .Get(x => x.TaxYear == request.TaxYear && x.IsDeleted == false && x.TaxAgentUtin == taxAgentUtin)
                  .GroupBy(v => new { v.TaxAgentName, v.TaxAgentUtin, v.TaxYear, v.TotalTaxDeducted, v.PeriodId });
                var details = monthlyGroups.Select(grp => new
                {
                    TaxAgentName = grp.Key.TaxAgentName,
                    TaxAgentUtin = grp.Key.TaxAgentUtin,
                    TotalTaxDeducted = grp.Key.TotalTaxDeducted,
                    TotalAmountFormated = Convert.ToDecimal(Convert.ToDecimal(grp.Sum(x => x.TotalTaxDeducted).ToString()).ToString(CultureInfo.InvariantCulture)).ToString("N"),
                    PeriodId = grp.Key.PeriodId,
                    TaxYear = grp.Key.TaxYear,
                    Count = grp.Count()
                }).AsEnumerable()
            .Select(g => new EmployerMonthlyReturnsDto
            {
                TaxAgentUtin = g.TaxAgentUtin,
                TaxAgentName = g.TaxAgentName,
                TotalAmount = g.TotalTaxDeducted,
                    PeriodId = g.PeriodId,
                    PeriodValueCount = g.Count,
                    TotalAmountFormated = g.TotalAmountFormated,
                    TaxYear = g.TaxYear

                }).AsQueryable();



                // Only the first group feeds MonthlyCount and MonthlyAmount; when no monthly rows
                // exist, both are left unset.
                if (details.Count() > 0)
                {
                    returnObj.MonthlyCount = details?.FirstOrDefault()?.PeriodValueCount;
                    returnObj.MonthlyAmount = details?.FirstOrDefault()?.TotalAmountFormated;

                }

                return returnObj;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while fetching GetAnnualReturnDetailQueryHandler.");

                // The result carries a generic message, so callers learn only that the request
                // failed while the exception details go to the log.
                return SharedKernel.Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
            }
        }
    }
}
