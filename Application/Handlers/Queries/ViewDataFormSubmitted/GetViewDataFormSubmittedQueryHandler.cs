/*
 * Lists the employer data forms filed for a tax year, optionally for one payer UTIN, each loaded
 * with its directors and sorted by organization name. The query runs read-only, with no change
 * tracking. An empty result becomes a NotFound error, and any exception is logged and turned into
 * a DatabaseError, so callers get an ErrorOr value instead of a throw.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Employer;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.ViewDataFormSubmitted;

internal sealed class GetViewDataFormSubmittedQueryHandler : IQueryHandler<GetViewDataFormSubmittedQuery, IEnumerable<EmployerDataForm>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetViewDataFormSubmittedQueryHandler> _logger;

    public GetViewDataFormSubmittedQueryHandler(IUnitOfWork unitOfWork, ILogger<GetViewDataFormSubmittedQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<IEnumerable<EmployerDataForm>>> Handle(GetViewDataFormSubmittedQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Without a payer UTIN every employer's form for the year is listed.
            var forms = await _unitOfWork.Set<EmployerDataForm>()
                .Include(x => x.Directors)
                .Where(x => x.TaxYear == request.taxYear && (string.IsNullOrEmpty(request.payerUtin) || x.OrganizationUtin == request.payerUtin))
                .OrderBy(x => x.OrganizationName)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // An empty list is reported as an error, so a successful result holds at least one
            // form.
            if (forms.Count == 0)
            {
                return Errors.Common.NotFound("EmployerDataForm.NotFound", $"No employer data form was submitted for {request.taxYear}.");
            }

            return ErrorOrFactory.From<IEnumerable<EmployerDataForm>>(forms);
        }
        catch (Exception ex)
        {
            // The log entry records both the UTIN and the year, while the returned error carries
            // only a generic message.
            _logger.LogError(ex, "An error occurred while retrieving the employer data form of {PayerUtin} for Tax Year: {TaxYear}", request.payerUtin, request.taxYear);
            return Errors.Infrastructure.DatabaseError("EmployerDataForm.View", "Failed to process request");
        }
    }
}
