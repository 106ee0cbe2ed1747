/*
 * Disapproves a pending individual taxpayer registration. Handle requires a reason, looks the user
 * up by contact email, and returns any result from TaxpayerRegistry.CheckPendingAsync as the
 * outcome. Otherwise it passes the user and the reason to TaxpayerRegistry.DisapproveAsync
 * together with the email service. Any exception is logged and returned as a database error.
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

namespace Application.Handlers.Commands.Payers.DisapproveIndividual;

internal sealed class DisapproveIndividualCommandHandler : ICommandHandler<DisapproveIndividualCommand, MessageClass>
{
    private readonly UserManager<User> _userManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IEmailService _emailService;
    private readonly ILogger<DisapproveIndividualCommandHandler> _logger;

    public DisapproveIndividualCommandHandler(UserManager<User> userManager, IUnitOfWork unitOfWork,
        IEmailService emailService, ILogger<DisapproveIndividualCommandHandler> logger)
    {
        _userManager = userManager;
        _unitOfWork = unitOfWork;
        _emailService = emailService;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(DisapproveIndividualCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // The reason is checked before any lookup, so a blank one fails without touching the
            // user store.
            if (string.IsNullOrWhiteSpace(request.Reason))
            {
                return Errors.Common.Validation("Reason", "A reason is required");
            }

            // A blank email skips the lookup and hands null to CheckPendingAsync, which stands
            // between a missing user and DisapproveAsync.
            var user = string.IsNullOrWhiteSpace(request.ContactEmail) ? null : await _userManager.FindByEmailAsync(request.ContactEmail);
            var pending = await TaxpayerRegistry.CheckPendingAsync(_userManager, user, Roles.Individual);
            if (pending is not null)
            {
                return pending.Value;
            }

            // The phrase "an individual taxpayer" describes the registration kind to
            // DisapproveAsync alongside the reason.
            await TaxpayerRegistry.DisapproveAsync(_unitOfWork, _emailService, user, request.Reason, "an individual taxpayer", cancellationToken);

            // Unlike approval, no reference is issued, so Data stays empty.
            return new MessageClass { StatusId = 1, Message = "Taxpayer registration disapproved" };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while disapproving the taxpayer registration of {ContactEmail}", request.ContactEmail);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
