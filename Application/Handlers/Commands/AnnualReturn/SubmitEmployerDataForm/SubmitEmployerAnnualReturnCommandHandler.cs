/*
 * Records an employer's data form for a tax year, at most once per organisation UTIN and year. The
 * handler validates the UTIN and year, checks for an existing form, builds an EmployerDataForm
 * whose directors become child rows stamped with the caller's email, and saves both in one call,
 * returning the new form id. Query or save failures are logged and returned as a database error.
 */
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Employer;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.SubmitEmployerDataForm;

internal sealed class SubmitEmployerAnnualReturnCommandHandler : ICommandHandler<SubmitEmployerAnnualReturnCommand, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IUserContext _userContext;
    private readonly ILogger<SubmitEmployerAnnualReturnCommandHandler> _logger;

    public SubmitEmployerAnnualReturnCommandHandler(IUnitOfWork unitOfWork, IUserContext userContext, ILogger<SubmitEmployerAnnualReturnCommandHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _userContext = userContext;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(SubmitEmployerAnnualReturnCommand request, CancellationToken cancellationToken)
    {
        // Both checks run outside the try, so bad input returns a validation error without a
        // query; a whitespace-only UTIN counts as missing.
        if (string.IsNullOrWhiteSpace(request.OrganizationUtin))
        {
            return Errors.Common.Validation("EmployerDataForm.OrganizationUtin", "Organization UTIN is required.");
        }

        // Rejects the default 0 as well as negative years.
        if (request.TaxYear <= 0)
        {
            return Errors.Common.Validation("EmployerDataForm.TaxYear", "Tax year is required.");
        }

        try
        {
            // The match is on UTIN and year alone; any earlier form for them yields a conflict.
            var alreadyFiled = await _unitOfWork.Set<EmployerDataForm>()
                .AnyAsync(x => x.OrganizationUtin == request.OrganizationUtin && x.TaxYear == request.TaxYear, cancellationToken);
            if (alreadyFiled)
            {
                return Errors.Common.Conflict("EmployerDataForm.Exists", $"The employer data form for {request.TaxYear} has already been submitted.");
            }

            // For Directors a null list counts as empty, blank names are dropped, the rest trimmed
            // and duplicates kept: [" A ", "", null] gives one director, "A".
            var form = new EmployerDataForm
            {
                TaxYear = request.TaxYear,
                OrganizationName = request.OrganizationName,
                OrganizationUtin = request.OrganizationUtin,
                OrganizationAddress = request.OrganizationAddress,
                EmailAddress = request.EmailAddress,
                BusinessTelephone = request.BusinessTelephone,
                NatureOfBusiness = request.NatureOfBusiness,
                ContactPersonName = request.ContactPersonName,
                ContactPersonPhone = request.ContactPersonPhone,
                CEOName = request.CEOName,
                TaxConsultantInfo = request.TaxConsultantInfo,
                PAYERegistrationNo = request.PAYERegistrationNo,
                CACRegistrationNo = request.CACRegistrationNo,
                CreatedBy = _userContext.Email,
                Directors = (request.Directors ?? [])
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Select(name => new EmployerDataFormDirectors { DirectorName = name.Trim(), CreatedBy = _userContext.Email })
                    .ToList()
            };

            // Adding the form also adds its Directors, so one SaveChanges writes both and the
            // form's Id is read after it.
            await _unitOfWork.Set<EmployerDataForm>().AddAsync(form, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new MessageClass
            {
                StatusId = 1,
                Message = "Employer data form submitted successfully.",
                Data = form.Id
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while submitting the employer data form for {OrganizationUtin}, Tax Year: {TaxYear}", request.OrganizationUtin, request.TaxYear);
            // This error carries the EmployerDataForm.Submit code rather than an empty one.
            return Errors.Infrastructure.DatabaseError("EmployerDataForm.Submit", "Failed to process request");
        }
    }
}
