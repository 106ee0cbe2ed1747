/*
 * Builds per-agent summaries of Form A returns for one tax year for the signed-in user. Handle
 * loads the user by the email from the user context. If that user has no payer UTIN, non-deleted
 * returns from every agent are summarised; otherwise only that agent's are. Each group gets summed
 * income and tax, formatted strings and a record count, and the list is sorted by agent name in
 * memory. Any exception is logged and returned as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;
using System.Globalization;

namespace Application.Handlers.Queries.AllFormAReturn;
internal class GetAllFormAReturnListQueryHandler : IQueryHandler<GetAllFormAReturnListQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    private readonly IEmployerFormAReturnsRepository _employerFormAReturnsRepository;
    private readonly ILogger<GetAllFormAReturnListQueryHandler> _logger;
    private readonly IUserContext _userContext;
    private readonly IUserRespository _userRepository;

    public GetAllFormAReturnListQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository, 
        ILogger<GetAllFormAReturnListQueryHandler> logger,
        IUserContext userContext, IUserRespository userRepository)
    {
        _employerFormAReturnsRepository = employerFormAReturnsRepository;
        _logger = logger;
        _userContext = userContext;
        _userRepository = userRepository;
    }

    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GetAllFormAReturnListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            List<EmployerFormAReturnsDto> FormAReturnDtos = new List<EmployerFormAReturnsDto>();
            var email = _userContext.Email;
            // When no user matches the email, a NotFound error is returned before any return
            // records are queried.
            var user = await _userRepository.GetByEmailAsync(email);
            if (user is null)
            {
                return Errors.Common.NotFound("User", "User not found");
            }
            var taxAgentUtin = user.PayerUtin;
            // A null or empty taxYear falls back to the current local year as a string. Year is
            // compared as a string, so the request value must match the stored text exactly.
            var usedTaxYear = !string.IsNullOrEmpty(request.taxYear) ? request.taxYear : Convert.ToString(DateTime.Now.Year);
            // An empty UTIN is handled like a missing one: no agent filter is applied.
            if(string.IsNullOrEmpty(taxAgentUtin))
            {
                // CreatedAt is part of the group key, so one agent's returns created at different
                // instants become separate rows. StaffCount is the number of return records in
                // each group. CreatedOnFormated uses invariant month names and a 12-hour clock
                // with AM/PM.
                FormAReturnDtos = await _employerFormAReturnsRepository.Get(x => x.Year == usedTaxYear && x.IsDeleted == false)
                .GroupBy(x => new
                {
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = x.TaxAgentName,
                    Year = x.Year,
                    CreatedAt = x.CreatedAt,
                })
                .Select(v => new EmployerFormAReturnsDto()
                {
                    TaxAgentUtin = v.Key.TaxAgentUtin,
                    TaxAgentName = v.Key.TaxAgentName,
                    Year = v.Key.Year,
                    CreatedOnFormated = v.Key.CreatedAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                    TotalIncome = v.Sum(c => c.TotalIncome),
                    TotalFormAMonthIncomeFormated = Convert.ToDecimal(Convert.ToDecimal(v.Sum(f => f.TotalIncome)).ToString(CultureInfo.InvariantCulture)).ToString("N"),
                    TotalFormAMonthTaxComputedFormated = Convert.ToDecimal(Convert.ToDecimal(v.Sum(f => f.TaxPayable)).ToString(CultureInfo.InvariantCulture)).ToString("N"),
                    StaffCount = Convert.ToInt64(v.Count()),
                })
                .ToListAsync().ConfigureAwait(false);
            }
            else
            {
                // This projection is the same as the one above apart from the extra agent UTIN
                // filter, so a change to one should be made to both.
                FormAReturnDtos = await _employerFormAReturnsRepository.Get(x => x.Year == usedTaxYear && x.IsDeleted == false && x.TaxAgentUtin == taxAgentUtin)
                .GroupBy(x => new
                {
                    TaxAgentUtin = x.TaxAgentUtin,
                    TaxAgentName = x.TaxAgentName,
                    Year = x.Year,
                    CreatedAt = x.CreatedAt,
                })
                .Select(v => new EmployerFormAReturnsDto()
                {
                    TaxAgentUtin = v.Key.TaxAgentUtin,
                    TaxAgentName = v.Key.TaxAgentName,
                    Year = v.Key.Year,
                    CreatedOnFormated = v.Key.CreatedAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo),
                    TotalIncome = v.Sum(c => c.TotalIncome),
                    TotalFormAMonthIncomeFormated = Convert.ToDecimal(Convert.ToDecimal(v.Sum(f => f.TotalIncome)).ToString(CultureInfo.InvariantCulture)).ToString("N"),
                    TotalFormAMonthTaxComputedFormated = Convert.ToDecimal(Convert.ToDecimal(v.Sum(f => f.TaxPayable)).ToString(CultureInfo.InvariantCulture)).ToString("N"),
                    StaffCount = Convert.ToInt64(v.Count()),
                })
                .ToListAsync().ConfigureAwait(false);
            }
            // Ordering runs after the rows are loaded, so agent names are compared in memory. The
            // returned IQueryable wraps a list, not the database, so later query operators also
            // run in memory.
            return new Response<IQueryable<EmployerFormAReturnsDto>>(FormAReturnDtos.OrderBy(x => x.TaxAgentName).ToList().AsQueryable(), true);
        }
        catch (Exception ex)
        {
            // The log records the raw request value, which may be empty even when the current year
            // was used as the default.
            _logger.LogError(ex, "An error occurred while retieving Form A returns list for Tax Year: {TaxYear}", request.taxYear);
            // Callers get only a generic message; the exception details are kept in the log.
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
