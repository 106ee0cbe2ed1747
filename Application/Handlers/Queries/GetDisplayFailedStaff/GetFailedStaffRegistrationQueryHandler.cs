/*
 * Finds the signed-in user by the email in the user context and returns that user's failed
 * employee registration rows, newest first. The result is a query that has not run yet, so the
 * database read happens when the caller enumerates it, not inside this method.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Employee;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetDisplayFailedStaff;

internal sealed class GetFailedStaffRegistrationQueryHandler : IQueryHandler<GetFailedStaffRegistrationQuery, Response<IQueryable<EmployeeRegistrationFailedTransaction>>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly IUserRespository _userRepository;
    private readonly ILogger<GetFailedStaffRegistrationQueryHandler> _logger;

    public GetFailedStaffRegistrationQueryHandler(IUnitOfWork unitOfWork, IUserContext userContext,
        IUserRespository userRepository, ILogger<GetFailedStaffRegistrationQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _userRepository = userRepository;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<IQueryable<EmployeeRegistrationFailedTransaction>>>> Handle(GetFailedStaffRegistrationQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The email comes from the user context; if no user matches, the result is NotFound
            // rather than an empty list.
            var user = await _userRepository.GetByEmailAsync(_userContext.Email);
            if (user is null)
            {
                return Errors.Common.NotFound("User", "User not found");
            }

            // Only an employer holds a tax agent reference; anyone else has no failed staff rows.
            var failed = _unitOfWork.Set<EmployeeRegistrationFailedTransaction>()
                .Where(x => user.TaxAgentReferenceNo != null && x.TaxAgentReferenceNumber == user.TaxAgentReferenceNo)
                .OrderByDescending(x => x.CreatedAt);
            // Because failed is still an IQueryable, any filter the caller adds to it becomes part
            // of the same database query.
            return new Response<IQueryable<EmployeeRegistrationFailedTransaction>>(failed, true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving failed staff registrations for {Email}", _userContext.Email);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
