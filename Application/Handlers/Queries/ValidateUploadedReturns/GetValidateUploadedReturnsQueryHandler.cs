/*
 * Tells whether a payer already has an undeleted return of a given type for a period. The type
 * must be a ReturnTypes name, and Monthly and Withholding also need a month. Each type is checked
 * with AnyAsync against its own repository. Annual returns match on agent and numeric year, and
 * monthly returns add the month. Form A returns match on the year as text. Any other type is
 * checked as withholding, by text year and month. Both outcomes are successful answers that carry
 * the flag and a message naming the type and period.
 */
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Messaging;
using Application.Models;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.ValidateUploadedReturns;

internal sealed class GetValidateUploadedReturnsQueryHandler : IQueryHandler<GetValidateUploadedReturnsQuery, ValidateUploadedReturnResponseDto>
{
    private readonly IEmployerReturnRepository _employerReturnRepository;
    private readonly IEmployerFormAReturnsRepository _employerFormAReturnsRepository;
    private readonly IEmployerMonthlyReturnsRepository _employerMonthlyReturnsRepository;
    private readonly IWithholdingReturnRepository _withholdingReturnRepository;
    private readonly ILogger<GetValidateUploadedReturnsQueryHandler> _logger;

    public GetValidateUploadedReturnsQueryHandler(
        IEmployerReturnRepository employerReturnRepository,
        IEmployerFormAReturnsRepository employerFormAReturnsRepository,
        IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository,
        IWithholdingReturnRepository withholdingReturnRepository,
        ILogger<GetValidateUploadedReturnsQueryHandler> logger)
    {
        _employerReturnRepository = employerReturnRepository;
        _employerFormAReturnsRepository = employerFormAReturnsRepository;
        _employerMonthlyReturnsRepository = employerMonthlyReturnsRepository;
        _withholdingReturnRepository = withholdingReturnRepository;
        _logger = logger;
    }

    public async Task<ErrorOr<ValidateUploadedReturnResponseDto>> Handle(GetValidateUploadedReturnsQuery request, CancellationToken cancellationToken)
    {
        // This is an exact, case-sensitive comparison with the enum's member names.
        if (!Enum.GetNames<ReturnTypes>().Contains(request.returnType))
        {
            return Errors.Common.Validation("ValidateUploadedReturns.ReturnType", $"Unknown return type '{request.returnType}'.");
        }

        // byMonth drives both the month requirement and the period wording, so Annual and
        // FormAReturns ignore any monthId sent.
        var byMonth = request.returnType is nameof(ReturnTypes.Monthly) or nameof(ReturnTypes.Withholding);
        if (byMonth && request.monthId == null)
        {
            return Errors.Common.Validation("ValidateUploadedReturns.MonthId", "A month is required for monthly and withholding returns.");
        }

        try
        {
            // Form A and withholding rows keep the year as text.
            var year = Convert.ToString(request.taxYear);
            // The default arm is reached by every valid name other than Annual, Monthly and
            // FormAReturns, and it queries the withholding table.
            var filed = request.returnType switch
            {
                nameof(ReturnTypes.Annual) => await _employerReturnRepository
                    .Get(x => x.TaxAgentUtin == request.payerUtin && x.TaxYear == request.taxYear && x.IsDeleted != true)
                    .AnyAsync(cancellationToken),
                nameof(ReturnTypes.Monthly) => await _employerMonthlyReturnsRepository
                    .Get(x => x.TaxAgentUtin == request.payerUtin && x.TaxYear == request.taxYear && x.MonthId == request.monthId && x.IsDeleted != true)
                    .AnyAsync(cancellationToken),
                nameof(ReturnTypes.FormAReturns) => await _employerFormAReturnsRepository
                    .Get(x => x.TaxAgentUtin == request.payerUtin && x.Year == year && !x.IsDeleted)
                    .AnyAsync(cancellationToken),
                _ => await _withholdingReturnRepository
                    .Get(x => x.TaxAgentUtin == request.payerUtin && x.TaxYear == year && x.MonthId == request.monthId && x.IsDeleted != true)
                    .AnyAsync(cancellationToken)
            };

            // With monthId 3, the period reads "month 3 of " followed by the year. Without a
            // month, it is the year alone.
            var period = byMonth ? $"month {request.monthId} of {request.taxYear}" : $"{request.taxYear}";
            // A filed return is not an error: IsAlreadyFiled is true when at least one matching
            // row exists, and the message changes with it.
            return new ValidateUploadedReturnResponseDto
            {
                IsAlreadyFiled = filed,
                Message = filed
                    ? $"The {request.returnType} return for {period} has already been filed."
                    : $"No {request.returnType} return has been filed for {period}."
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while checking the {ReturnType} return of {PayerUtin} for Tax Year: {TaxYear}", request.returnType, request.payerUtin, request.taxYear);
            // Unlike most handlers here, the database error carries the code
            // "ValidateUploadedReturns" rather than an empty one.
            return Errors.Infrastructure.DatabaseError("ValidateUploadedReturns", "Failed to process request");
        }
    }
}
