/*
 * Overwrites the contact details and verified amount on a payer's annual return for one tax year.
 * The handler checks the UTIN and year, finds the undeleted annual EmployerReturns header for
 * them, copies the request fields onto it and saves, returning the header id in Data. Exceptions
 * from the query or save are logged and turned into a database error.
 */
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.Messaging;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Commands.AnnualReturn.EmployerAnnualReturn;

internal sealed class UpdatePayerInfoInEmployerReturnsCommandHandler(
    IEmployerReturnRepository employerReturnRepository,
    ILogger<UpdatePayerInfoInEmployerReturnsCommandHandler> logger) : ICommandHandler<UpdatePayerInfoInEmployerReturnsCommand, MessageClass>
{
    public async Task<ErrorOr<MessageClass>> Handle(UpdatePayerInfoInEmployerReturnsCommand request, CancellationToken cancellationToken)
    {
        // Checked before the try, so missing input yields a validation error without touching the
        // database.
        if (string.IsNullOrEmpty(request.PayerUtin) || request.TaxYear is null)
        {
            return Errors.Common.Validation("AnnualReturn.PayerInfo", "Payer UTIN and tax year are required.");
        }

        try
        {
            // Takes the first undeleted annual header filed under this UTIN for the year;
            // withdrawn headers, marked deleted, are skipped.
            var employerReturn = await employerReturnRepository
                .Get(x => x.TaxAgentUtin == request.PayerUtin && x.TaxYear == request.TaxYear && x.ReturnType == (int)ReturnTypes.Annual && x.IsDeleted == false)
                .FirstOrDefaultAsync(cancellationToken);
            if (employerReturn is null)
            {
                return Errors.Common.NotFound("AnnualReturn.NotFound", $"No annual return filed by {request.PayerUtin} for {request.TaxYear}.");
            }

            // Every field is overwritten, so a null in the request clears the stored value.
            employerReturn.CourtesyTitle = request.CourtesyTitle;
            employerReturn.Area = request.Area;
            employerReturn.City = request.City;
            employerReturn.HouseNumber = request.Number;
            employerReturn.Salutation = request.Salutation;
            employerReturn.VerifiedAmountPaid = request.VerifiedAmountPaid;
            await employerReturnRepository.SaveChangesAsync(cancellationToken);

            return new MessageClass { StatusId = 1, Message = "Payer details updated.", Data = employerReturn.Id };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while updating payer details of {PayerUtin} for Tax Year: {TaxYear}", request.PayerUtin, request.TaxYear);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
