/*
 * Registers an employer's staff from an uploaded spreadsheet. Handle finds the signed-in employer
 * and requires a tax agent reference number and a file. It stores the upload, reads it against the
 * configured template, and passes each row to RegisterAsync. Rows that register are listed with
 * their UTIN. Rows that fail are kept as EmployeeRegistrationFailedTransaction records tagged with
 * their sheet row, and one save after the loop writes them. A failing row does not stop the
 * others, but any exception ends the import, is logged and is returned as a database error.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using Application.Abstractions.Authentication;
using Application.Abstractions.Authentication.Custom;
using Application.Abstractions.Data;
using Application.Abstractions.Files;
using Application.Abstractions.GenericRepository;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Employee;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharedKernel;

namespace Application.Handlers.Commands.Payers.ProcessImportedEmployee;

internal sealed class ProcessImportedEmployeeRegistrationCommandHandler : ICommandHandler<ProcessImportedEmployeeRegistrationCommand, MessageClass>
{
    private readonly IUserContext _userContext;
    private readonly UserManager<User> _userManager;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFileStore _fileStore;
    private readonly IExcelUtility _excelUtility;
    private readonly AppSettings _appSettings;
    private readonly ILogger<ProcessImportedEmployeeRegistrationCommandHandler> _logger;

    public ProcessImportedEmployeeRegistrationCommandHandler(IUserContext userContext, UserManager<User> userManager,
        IUnitOfWork unitOfWork, IFileStore fileStore, IExcelUtility excelUtility, IOptions<AppSettings> appSettings,
        ILogger<ProcessImportedEmployeeRegistrationCommandHandler> logger)
    {
        _userContext = userContext;
        _userManager = userManager;
        _unitOfWork = unitOfWork;
        _fileStore = fileStore;
        _excelUtility = excelUtility;
        _appSettings = appSettings.Value;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(ProcessImportedEmployeeRegistrationCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // The employer is the account behind the current user's email; no email means no
            // employer.
            var employer = _userContext.Email is null ? null : await _userManager.FindByEmailAsync(_userContext.Email);
            if (employer is null)
            {
                return Errors.Common.NotFound("User", "User not found");
            }
            // Only an account holding a tax agent reference may register staff, since that
            // reference is stamped on each new staff user.
            if (string.IsNullOrEmpty(employer.TaxAgentReferenceNo))
            {
                return Errors.Common.Validation("Employer", "Only an approved tax agent can register staff");
            }
            if (request.File is null)
            {
                return Errors.Common.Validation("File", "Kindly attach the employee registration sheet.");
            }

            // The upload is stored first because ReadChecked works from the stored path.
            var path = await _fileStore.SaveAsync(request.File, "EmployeeRegistration", cancellationToken);
            var sheet = ExcelImport.ReadChecked(_excelUtility, path, _appSettings.EmployeeRegistrationTemplateName);
            if (sheet.IsError)
            {
                return sheet.Errors;
            }

            var registered = new List<object>();
            var failed = 0;
            // Rows run one at a time, each awaiting its user lookups before the next begins.
            foreach (DataRow row in sheet.Value.Rows)
            {
                var (failure, utin) = await RegisterAsync(row, employer, cancellationToken);
                if (failure is null)
                {
                    registered.Add(new { StaffEmail = row.Text("StaffEmail"), Utin = utin });
                    continue;
                }

                // IndexOf plus 2 gives the sheet row after the heading, so the first data row is
                // stored as 2.
                failure.FailedTransactionId = sheet.Value.Rows.IndexOf(row) + 2;
                _unitOfWork.Set<EmployeeRegistrationFailedTransaction>().Add(failure);
                failed++;
            }

            // This single save writes the failed transactions added during the loop.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            // The counts cover every row, e.g. 10 rows with 3 failures give "7 employee(s)
            // registered, 3 failed".
            return new MessageClass { StatusId = 1, Message = $"{registered.Count} employee(s) registered, {failed} failed", Data = registered };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing the employee registration upload of {Email}", _userContext.Email);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }

    // Registers one sheet row and returns its UTIN, or the failed transaction to store when it cannot be registered.
    private async Task<(EmployeeRegistrationFailedTransaction Failure, string Utin)> RegisterAsync(DataRow row, User employer, CancellationToken cancellationToken)
    {
        // The failure record is filled from the row up front, so every exit can return it. It
        // starts as 400, and only a duplicate email turns it into 409.
        var failure = new EmployeeRegistrationFailedTransaction
        {
            TaxAgentReferenceNumber = employer.TaxAgentReferenceNo,
            CourtesyTitle = row.Text("CourtesyTitle"),
            Surname = row.Text("Surname"),
            FirstName = row.Text("FirstName"),
            OtherName = row.Text("OtherName"),
            PhoneNumber = row.Text("PhoneNumber"),
            StaffEmail = row.Text("StaffEmail"),
            StatusCode = StatusCodes.Status400BadRequest,
            CreatedBy = employer.Email
        };
        // A null from row.Text counts as missing; the phone number, title and other names are
        // optional.
        if (failure.Surname is null || failure.FirstName is null || failure.StaffEmail is null)
        {
            failure.StatusMessage = "Surname, first name and staff email are required";
            return (failure, null);
        }
        // EmailAddressAttribute only checks that the text has the form of an address, not that the
        // address exists.
        if (!new EmailAddressAttribute().IsValid(failure.StaffEmail))
        {
            failure.StatusMessage = "The staff email is not a valid email address";
            return (failure, null);
        }

        // An account already using the email makes the row a conflict, and the existing account's
        // details are returned alongside the row's own.
        var existing = await _userManager.FindByEmailAsync(failure.StaffEmail);
        if (existing is not null)
        {
            failure.StatusCode = StatusCodes.Status409Conflict;
            failure.StatusMessage = "The staff email is already registered";
            failure.ReturnedSurname = existing.LastName;
            failure.ReturnedFirstName = existing.FirstName;
            failure.ReturnedPhoneNumber = existing.PhoneNumber;
            failure.ReturnedStaffEmail = existing.Email;
            failure.ReturnedUtin = existing.PayerUtin;
            return (failure, null);
        }

        // The staff user is created without a password and linked to the employer through
        // EmployerReferenceNo.
        var staff = new User
        {
            UserName = failure.StaffEmail,
            Email = failure.StaffEmail,
            FirstName = failure.FirstName,
            LastName = failure.Surname,
            PhoneNumber = failure.PhoneNumber,
            EmployerReferenceNo = employer.TaxAgentReferenceNo
        };
        var created = await _userManager.CreateAsync(staff);
        if (!created.Succeeded)
        {
            // All Identity error descriptions are joined into one message, separated by spaces.
            failure.StatusMessage = string.Join(" ", created.Errors.Select(e => e.Description));
            return (failure, null);
        }

        await _userManager.AddToRoleAsync(staff, Roles.Individual);
        // The reference from TaxpayerRegistry.RegisterAsync is returned as the row's Utin, after
        // the Individual role is added.
        return (null, await TaxpayerRegistry.RegisterAsync(_unitOfWork, staff, staff.PhoneNumber, false, cancellationToken));
    }
}
