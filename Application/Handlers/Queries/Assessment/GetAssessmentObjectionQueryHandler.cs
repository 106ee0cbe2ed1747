/*
 * Lists a taxpayer's objections. The reference number is resolved to a UTIN, and all of that
 * payer's assessments are loaded once. Each assessment naming a PreviousAssessment is then
 * reported, newest first, with the amount of the assessment it revises.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Assessment;

using Domain.Application.Entities.DirectAssessments;

// An objection is a return filed again for an assessed year: its assessment names the one it revises in PreviousAssessment.
internal sealed class GetAssessmentObjectionQueryHandler : IQueryHandler<GetAssessmentObjectionQuery, MessageClass>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<GetAssessmentObjectionQueryHandler> _logger;

    public GetAssessmentObjectionQueryHandler(IUnitOfWork unitOfWork, ILogger<GetAssessmentObjectionQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ErrorOr<MessageClass>> Handle(GetAssessmentObjectionQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Only the first user with the reference number is used, and a user without a UTIN
            // counts as not found.
            var payerUtin = await _unitOfWork.Set<User>().Where(u => u.TaxPayerReferenceNo == request.TaxPayerRefNo)
                .Select(u => u.PayerUtin).FirstOrDefaultAsync(cancellationToken);
            if (string.IsNullOrEmpty(payerUtin))
            {
                return Errors.Common.NotFound("Taxpayer", "No taxpayer has this reference number");
            }

            var assessments = await _unitOfWork.Set<DirectAssessment>().Where(x => x.PayerUtin == payerUtin).ToListAsync(cancellationToken);
            // PreviousAmount is looked up only among this payer's loaded assessments, and is null
            // when the revised one is not among them.
            var objections = assessments.Where(x => x.PreviousAssessment != null).OrderByDescending(x => x.AddedOn).Select(x => new
            {
                x.AssessmentNumber,
                x.PreviousAssessment,
                x.TaxYear,
                x.AssessmentCount,
                PreviousAmount = assessments.FirstOrDefault(p => p.AssessmentNumber == x.PreviousAssessment)?.Amount,
                x.Amount,
                FiledOn = x.AddedOn,
            }).ToList();

            // With no objections the call still succeeds, reporting a count of 0 and an empty
            // list.
            return new MessageClass { StatusId = 1, Message = $"{objections.Count} objection(s) filed.", Data = objections };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving the objections of taxpayer {TaxPayerRefNo}", request.TaxPayerRefNo);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
