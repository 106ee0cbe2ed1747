/*
 * Approves a pending tax agent. It finds the user by id and lets
 * TaxpayerRegistry.CheckPendingAsync stop the request. It then registers the user through
 * TaxpayerRegistry.RegisterAsync to get a reference, mails that reference to the user and returns
 * it. Any exception is logged and turned into one generic infrastructure error.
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

namespace Application.Handlers.Commands.TaxAgent.ApproveTaxAgent;

internal sealed class ApproveTaxAgentCommandHandler : ICommandHandler<ApproveTaxAgentCommand, Response<string>>
{
    private readonly UserManager<User> _userManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IEmailService _emailService;
    private readonly ILogger<ApproveTaxAgentCommandHandler> _logger;

    public ApproveTaxAgentCommandHandler(UserManager<User> userManager, IUnitOfWork unitOfWork,
        IEmailService emailService, ILogger<ApproveTaxAgentCommandHandler> logger)
    {
        _userManager = userManager;
        _unitOfWork = unitOfWork;
        _emailService = emailService;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<string>>> Handle(ApproveTaxAgentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // A blank id skips the lookup, and a null user goes to the pending check.
            var user = string.IsNullOrWhiteSpace(request.AdhocRegID) ? null : await _userManager.FindByIdAsync(request.AdhocRegID);
            var pending = await TaxpayerRegistry.CheckPendingAsync(_userManager, user, Roles.TaxAgent);
            // A non-null check result is an error and is returned as it is. The lines below read
            // the user's fields, so they rely on this check to stop a null user.
            if (pending is not null)
            {
                return pending.Value;
            }

            var reference = await TaxpayerRegistry.RegisterAsync(_unitOfWork, user, user.PhoneNumber, true, cancellationToken);
            // The mail is sent only after RegisterAsync returns, so it can quote the new
            // reference.
            await _emailService.SendEmailAsync(user.Email, "Registration approved",
                $"Dear {user.FirstName}, your registration as a tax agent has been approved. Your tax agent reference number is {reference}.");

            return new Response<string>(reference, true, "Tax agent registration approved");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while approving the tax agent registration {AdhocRegID}", request.AdhocRegID);
            // The caller gets no detail of the exception; only the log holds it.
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
