/*
 * Reports whether the signed-in organisation has submitted its employer data form for a tax year.
 * The year text must parse as an integer, or a validation error is returned before any query runs.
 * The form is then looked up by the user context's UTIN and that year. A missing form is not an
 * error but a MessageClass with StatusId -1. A found form gives StatusId 1, its creation date in
 * the message and its Id as Data.
 */
using System.Globalization;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Employer;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DataForm.ValidateDataFormSubmission;

internal sealed class ValidateDataFormSubmissionQueryHandler : IQueryHandler<ValidateDataFormSubmissionQuery, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly ILogger<ValidateDataFormSubmissionQueryHandler> _logger;

    public ValidateDataFormSubmissionQueryHandler(IUnitOfWork unitOfWork, IUserContext userContext, ILogger<ValidateDataFormSubmissionQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(ValidateDataFormSubmissionQuery request, CancellationToken cancellationToken)
    {
        // int.TryParse rejects empty, non-numeric or out-of-range text, such as "2023/24", so the
        // error comes back without touching the database.
        if (!int.TryParse(request.taxYear, out var taxYear))
        {
            return Errors.Common.Validation("EmployerDataForm.TaxYear", "A valid tax year is required.");
        }

        try
        {
            var payerUtin = _userContext.Utin;
            // FirstOrDefaultAsync takes any one matching form without ordering, so when a year
            // holds several forms only one of them is reported.
            var form = await _unitOfWork.Set<EmployerDataForm>()
                .Where(x => x.OrganizationUtin == payerUtin && x.TaxYear == taxYear)
                .Select(x => new { x.Id, x.CreatedAt })
                .FirstOrDefaultAsync(cancellationToken);

            if (form is null)
            {
                return new MessageClass { StatusId = -1, Message = $"The employer data form for {taxYear} has not been submitted." };
            }

            // The date is formatted with the invariant culture, so month names come out in English
            // abbreviated form whatever the server's culture is.
            return new MessageClass
            {
                StatusId = 1,
                Message = $"The employer data form for {taxYear} was submitted on {form.CreatedAt.ToString("dd MMM yyyy", CultureInfo.InvariantCulture)}.",
                Data = form.Id
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while checking the employer data form for Tax Year: {TaxYear}", request.taxYear);
            return Errors.Infrastructure.DatabaseError("EmployerDataForm.Check", "Failed to process request");
        }
    }
}
