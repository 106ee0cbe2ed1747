/*
 * Answers a GetWithholdingReturnListQuery for one tax agent and month. It checks that both ids
 * were supplied and that the agent exists in the user repository. It then loads the agent's
 * withholding returns for that month from the returns repository, passing on the optional
 * uploaded-file and tax-relief filters, and keeps only returns for the requested tax year.
 * Validation, lookup and unexpected failures come back as ErrorOr errors rather than thrown
 * exceptions.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.EntityRepositories.Month;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Handlers.Queries.GetWithHoldingReturnSummary;
using Application.Helper;
using Application.Models.Withholding;
using ErrorOr;
using Microsoft.AspNetCore.Http;

using Microsoft.Extensions.Logging;

namespace Application.Handlers.Queries.GetWithholdingReturnList;

internal class GetWithholdingReturnListQueryHandler : IQueryHandler<GetWithholdingReturnListQuery, Response<IQueryable<WithholdingResponse>>>
{
    private readonly ILogger<GetWithholdingReturnListQueryHandler> _logger;
    private readonly IWithholdingReturnRepository _withholdingReturnRepository;
    private readonly IUserContext _userContext;
    private readonly IUserRespository _userRepository;
    private readonly IMonthsRepository _monthsRepository;

    public GetWithholdingReturnListQueryHandler(
        ILogger<GetWithholdingReturnListQueryHandler> logger, 
        IWithholdingReturnRepository withholdingReturnRepository,
        IUserContext userContext,
        IUserRespository userRepository,
        IMonthsRepository monthsRepository)
    {
        _logger = logger;
        _withholdingReturnRepository = withholdingReturnRepository;
        _userContext = userContext;
        _userRepository = userRepository;
        _monthsRepository = monthsRepository;
    }
    public async Task<ErrorOr<Response<IQueryable<WithholdingResponse>>>> Handle(GetWithholdingReturnListQuery request, CancellationToken cancellationToken)
    {
        // Check user id was supplied
        if (request.taxAgentId == null && !request.taxAgentId.HasValue)
        {
            // Both id checks return before any repository call, so a bad request never reaches the
            // database.
            return Error.Validation("WithholdingReturn.TaxAgentId", "No Tax Agent was supplied");
        }

        // Check month Id was supplied
        if (request.monthId == null)
        {
            return Error.Validation("WithholdingReturn.MonthId", "No month was supplied.");
        }

        try
        {
            // Calling .Value here does not throw, because the check above returned early when
            // taxAgentId was null.
            var user = await _userRepository.GetByIdAsync(request.taxAgentId.Value);

            if (user == null)
            {
                // An unknown agent ends the query here with NotFound, and no returns are loaded.
                return Error.NotFound("WithholdingReturn.FindUser", "No TaxAgent found");
            }

            List<WithholdingResponse> returns = [];
            // The filter values are handed to the repository as they are, nulls included, together
            // with the financial flag, agent id and month id.
            if (request.FilterByFileUploaded == null || request.FilterByTaxRelief == null)
            {
                returns = await _withholdingReturnRepository.WithholdingReturnListAsync(request.isFinancial.Value, request.taxAgentId.Value, request.monthId.Value, request.FilterByFileUploaded, request.FilterByTaxRelief);

            }
            else if (request.FilterByFileUploaded.Value == false)
            {
                returns = await _withholdingReturnRepository.WithholdingReturnListAsync(request.isFinancial.Value, request.taxAgentId.Value, request.monthId.Value, request.FilterByFileUploaded, request.FilterByTaxRelief);
            }
            else if (request.FilterByFileUploaded.Value == true)
            {
                returns = await _withholdingReturnRepository.WithholdingReturnListAsync(request.isFinancial.Value, request.taxAgentId.Value, request.monthId.Value, request.FilterByFileUploaded, request.FilterByTaxRelief);
         
            }
            else
            {
                returns = await _withholdingReturnRepository.WithholdingReturnListAsync(request.isFinancial.Value, request.taxAgentId.Value, request.monthId.Value);
        
            }

            // A null taxYear keeps every row. With taxYear "2024", a row whose TaxYear is "2023"
            // is dropped.
            returns = returns.Where(x => request.taxYear == null || x.TaxYear == request.taxYear).ToList();
            // The result is an in-memory list exposed as IQueryable, so any further query
            // operators run in memory.
            return Response<IQueryable<WithholdingResponse>>.Success(returns.AsQueryable());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // The exception message is used as both the error code and its description.
            return Error.Failure(ex.Message, ex.Message);
        }
    }
}
