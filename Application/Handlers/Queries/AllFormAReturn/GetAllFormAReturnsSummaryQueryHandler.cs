/*
 * Holds two handlers over the same Form A scope. The summary handler returns per-agent, per-year
 * totals across every year the user may see. The annual handler first restricts those returns to
 * one tax year. Both resolve the visible returns first and pass on a NotFound error unchanged.
 * Both log any exception and then return a generic database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.AllFormAReturn;

internal sealed class GetAllFormAReturnsSummaryQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository,
    IUserRespository userRepository, IUserContext userContext, ILogger<GetAllFormAReturnsSummaryQueryHandler> logger)
    : IQueryHandler<GetAllFormAReturnsSummaryQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GetAllFormAReturnsSummaryQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var returns = await FormAReturnScope.VisibleReturnsAsync(employerFormAReturnsRepository, userRepository, userContext);
            if (returns.IsError)
            {
                return returns.Errors;
            }

            // There is no year filter here, so each agent gets one row for every year it has
            // filed.
            return new Response<IQueryable<EmployerFormAReturnsDto>>(await FormAReturnScope.PerAgentAndYearAsync(returns.Value, cancellationToken), true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the Form A returns summary");
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}

/// <summary>
/// The current year is the fallback only after the visible returns are resolved, so an unknown user
/// still gets NotFound.
/// </summary>
internal sealed class GetAllAnnualFormAReturnQueryHandler(IEmployerFormAReturnsRepository employerFormAReturnsRepository,
    IUserRespository userRepository, IUserContext userContext, ILogger<GetAllAnnualFormAReturnQueryHandler> logger)
    : IQueryHandler<GetAllAnnualFormAReturnQuery, Response<IQueryable<EmployerFormAReturnsDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<EmployerFormAReturnsDto>>>> Handle(GetAllAnnualFormAReturnQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var returns = await FormAReturnScope.VisibleReturnsAsync(employerFormAReturnsRepository, userRepository, userContext);
            if (returns.IsError)
            {
                return returns.Errors;
            }

            // As in the list, a missing tax year means the current one.
            var usedTaxYear = !string.IsNullOrEmpty(request.taxYear) ? request.taxYear : Convert.ToString(DateTime.Now.Year);
            // The Where is added to the database query before grouping, so only that year's rows
            // are totalled.
            var rows = await FormAReturnScope.PerAgentAndYearAsync(returns.Value.Where(x => x.Year == usedTaxYear), cancellationToken);
            return new Response<IQueryable<EmployerFormAReturnsDto>>(rows, true);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving annual Form A returns for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
