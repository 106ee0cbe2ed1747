/*
 * Refuses a pending tax agent registration. It checks the reason first, then finds the user by id
 * and lets TaxpayerRegistry.CheckPendingAsync stop the request. TaxpayerRegistry.DisapproveAsync
 * then handles the refusal, with the mail service and a phrase for the role passed in. On success
 * the user's id is returned; any exception becomes one generic infrastructure error.
 */
using Application.Abstractions.Authentication;
using Application.Abstractions.Data;
using Application.Abstractions.Email;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.TaxAgent.DisapproveTaxAgent;

internal sealed class DisapproveTaxAgentCommandHandler : ICommandHandler<DisapproveTaxAgentCommand, Response<string>>
{
    private readonly UserManager<User> _userManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IEmailService _emailService;
    private readonly ILogger<DisapproveTaxAgentCommandHandler> _logger;

    public DisapproveTaxAgentCommandHandler(UserManager<User> userManager, IUnitOfWork unitOfWork,
        IEmailService emailService, ILogger<DisapproveTaxAgentCommandHandler> logger)
    {
        _userManager = userManager;
        _unitOfWork = unitOfWork;
        _emailService = emailService;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<string>>> Handle(DisapproveTaxAgentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // The reason is checked before any lookup, so a blank reason fails even for an unknown
            // id.
            if (string.IsNullOrWhiteSpace(request.Reason))
            {
                return Errors.Common.Validation("Reason", "A reason is required");
            }

            var user = string.IsNullOrWhiteSpace(request.AdhocRegID) ? null : await _userManager.FindByIdAsync(request.AdhocRegID);
            var pending = await TaxpayerRegistry.CheckPendingAsync(_userManager, user, Roles.TaxAgent);
            // A non-null result ends the handler with that error. The calls below use the user, so
            // they depend on this check to stop a null user.
            if (pending is not null)
            {
                return pending.Value;
            }

            // DisapproveAsync also receives the reason and the mail service; "a tax agent" is the
            // text this handler supplies for the role.
            await TaxpayerRegistry.DisapproveAsync(_unitOfWork, _emailService, user, request.Reason, "a tax agent", cancellationToken);

            // On success, Data holds the user's id rather than any reference.
            return new Response<string>(user.Id, true, "Tax agent registration disapproved");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while disapproving the tax agent registration {AdhocRegID}", request.AdhocRegID);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
