/*
 * Approves a pending individual taxpayer registration and emails the resulting reference. Handle
 * looks the user up by contact email and returns any result from
 * TaxpayerRegistry.CheckPendingAsync as the outcome. Otherwise it registers the user through
 * TaxpayerRegistry.RegisterAsync and sends the approval email. Any exception is logged and
 * returned as a database error.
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

namespace Application.Handlers.Commands.Payers.ApproveIndividual;

internal sealed class ApproveTaxPayerCommandHandler : ICommandHandler<ApproveTaxPayerCommand, MessageClass>
{
    private readonly UserManager<User> _userManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IEmailService _emailService;
    private readonly ILogger<ApproveTaxPayerCommandHandler> _logger;

    public ApproveTaxPayerCommandHandler(UserManager<User> userManager, IUnitOfWork unitOfWork,
        IEmailService emailService, ILogger<ApproveTaxPayerCommandHandler> logger)
    {
        _userManager = userManager;
        _unitOfWork = unitOfWork;
        _emailService = emailService;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(ApproveTaxPayerCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // A blank email skips the lookup and hands null to CheckPendingAsync; the steps after
            // it read user directly, so they rely on that check to stop a missing user.
            var user = string.IsNullOrWhiteSpace(request.ContactEmail) ? null : await _userManager.FindByEmailAsync(request.ContactEmail);
            var pending = await TaxpayerRegistry.CheckPendingAsync(_userManager, user, Roles.Individual);
            if (pending is not null)
            {
                return pending.Value;
            }

            // The phone number in the request wins over the one on the user record.
            var reference = await TaxpayerRegistry.RegisterAsync(_unitOfWork, user, request.ContactPhoneNo ?? user.PhoneNumber, false, cancellationToken);
            // The email goes out after registration, so a send failure is reported as a failure
            // although RegisterAsync has already run.
            await _emailService.SendEmailAsync(user.Email, "Registration approved",
                $"Dear {user.FirstName}, your registration as an individual taxpayer has been approved. Your taxpayer reference number is {reference}.");

            return new MessageClass { StatusId = 1, Message = "Taxpayer registration approved", Data = reference };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while approving the taxpayer registration of {ContactEmail}", request.ContactEmail);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
