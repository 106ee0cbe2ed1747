/*
 * Queues an acknowledgement email for a tax agent's submitted return, choosing one of four lookups
 * by the request's return type. Each branch queries its records, takes the first match's
 * submission date and builds a subject and body text. It then hands these to a Hangfire background
 * job on ServiceScheduler and returns at once. A MessageClass reports the outcome, with StatusId 1
 * when the job is queued and -1 when nothing matched or the type is not recognised. Any exception
 * is logged and turned into a database error result.
 */
using System.Globalization;
using System.Linq.Expressions;
using Application.Abstractions.Messaging;
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Employers;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Models.Withholding;
using Application.Scheduler;
using Domain.Application.Entities;
using Domain.Enums;
using ErrorOr;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReturn;

internal sealed class SendReturnsAcknowledgedmentMailQueryHandler :
    IQueryHandler<SendReturnsAcknowledgedmentMailQuery, MessageClass>
{
    private readonly IEmployerAnnualReturnsRepository _employerAnnualReturnsRepository;
    private readonly IEmployerReturnRepository _employerReturnRepository;
    private readonly IEmployerFormAReturnsRepository _employerFormAReturnsRepository;
    private readonly IEmployerMonthlyReturnsRepository _employerMonthlyReturnsRepository;
    private readonly IWithholdingReturnRepository _withholdingReturnRepository;
    private readonly ILogger<SendReturnsAcknowledgedmentMailQueryHandler> _logger;
    /// <summary>
    /// The unit of work supplies Set&lt;T&gt; for the direct queries on monthly summaries and the
    /// Months lookup in Handle.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public SendReturnsAcknowledgedmentMailQueryHandler(

        IEmployerAnnualReturnsRepository employerAnnualReturnsRepository,
        IEmployerReturnRepository employerReturnRepository,
        IEmployerFormAReturnsRepository employerFormAReturnsRepository,
        IEmployerMonthlyReturnsRepository employerMonthlyReturnsRepository,
        IWithholdingReturnRepository withholdingReturnRepository,
        ILogger<SendReturnsAcknowledgedmentMailQueryHandler> logger,
        IUnitOfWork unitOfWork)
    {
        _employerAnnualReturnsRepository = employerAnnualReturnsRepository;
        _employerReturnRepository = employerReturnRepository;
        _employerFormAReturnsRepository = employerFormAReturnsRepository;
        _employerMonthlyReturnsRepository = employerMonthlyReturnsRepository;
        _withholdingReturnRepository = withholdingReturnRepository;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Returns a MessageClass for both found and not-found cases, so a not-found case is not an
    /// error. Only a thrown exception yields an ErrorOr error.
    /// </summary>
    public async Task<ErrorOr<MessageClass>> Handle(SendReturnsAcknowledgedmentMailQuery request, CancellationToken cancellationToken)
    {
        try
        {
            MessageClass result = new();
            if (!string.IsNullOrEmpty(request.TypeOfReturn))
            {
                // ReturnTypes.Annual.ToString() gives the enum member name, so the match is exact
                // and case-sensitive. A value of "annual" is not "Annual" and falls through to the
                // final else branch.
                if (request.TypeOfReturn == ReturnTypes.Annual.ToString())
                {
                    var existingReturns = await _employerAnnualReturnsRepository.Get(x => x.TaxAgentUtin == request.TaxAgentUtin && x.TaxYear == request.TaxYear)
                        .ToListAsync().ConfigureAwait(false);
                    if (existingReturns.Any())
                    {
                        // No ordering is applied, so the record treated as first, and so the
                        // submitted date, is whichever row the query returns first.
                        var firstReturn = existingReturns.FirstOrDefault();
                        var submittedDate = firstReturn.CreatedAt;
                        // Hangfire evaluates and serializes these arguments when the job is
                        // enqueued, and a worker runs the send later. StatusId 1 therefore means
                        // the mail was scheduled, not delivered.
                        BackgroundJob.Enqueue<ServiceScheduler>(x => x.SendReturnsAcknowledgedmentAsync(request.TaxAgentUtin, $"{request.TaxYear} Annual Return Acknowledgement.", Convert.ToInt32(request.TaxYear), submittedDate, $"{request.TaxYear} Annual Return."));
                        result.StatusId = 1;
                        result.Message = $"Transaction has been initiated successfully.";
                        return result;
                    }
                    else
                    {
                        result.StatusId = -1;
                        result.Message = $"Annual return not found";
                        return result;
                    }
                }
                else if (request.TypeOfReturn == ReturnTypes.Monthly.ToString())
                {
                    // Include loads the Month navigation so that MonthName is available both to
                    // the filter and to the subject built below. The filter compares request.Month
                    // with the stored month name exactly.
                    var summaries = await _unitOfWork.Set<EmployerMonthlyReturnSummary>().Include(x => x.Month)
                        .Where(x => x.TaxAgentUtin == request.TaxAgentUtin && x.TaxYear == request.TaxYear &&  x.Month.MonthName == request.Month).ToListAsync().ConfigureAwait(false);
                    if (summaries.Any())
                    {
                        var firstSummary = summaries.FirstOrDefault();
                        var submittedDate = firstSummary.CreatedOn;
                        var narration = firstSummary.Narration;
                        // If Month were null, the subject would start with an empty month name
                        // rather than throwing.
                        var monthSubmittedName = firstSummary?.Month?.MonthName ?? "";
                        // The summary's own Narration becomes the body text, unlike the other
                        // branches, which compose it from the month and year.
                        BackgroundJob.Enqueue<ServiceScheduler>(x => x.SendReturnsAcknowledgedmentAsync(request.TaxAgentUtin, $"{monthSubmittedName} Monthly Return Acknowledgement.", request.TaxYear, submittedDate, $"{narration}"));
                        result.StatusId = 1;
                        result.Message = $"Transaction has been initiated successfully.";
                        return result;
                    }
                    else
                    {
                        result.StatusId = -1;
                        result.Message = $"Monthly return summary not found";
                        return result;
                    }

                }
                else if (request.TypeOfReturn == ReturnTypes.Withholding.ToString())
                {
                    // Rows are limited to one transaction reference for the agent, skip
                    // soft-deleted entries and are joined to Months to get the month name. Rows
                    // that share a month, creation time, agent and year collapse into one group.
                    // For example, three lines saved together under one reference produce a single
                    // WithholdingDto.
                    var withholdings = await (from a in _withholdingReturnRepository.GetAll()
                                                      join b in _unitOfWork.Set<Months>()
                                                      on a.MonthId equals b.MonthId
                                                      where a.TaxAgentUtin == request.TaxAgentUtin && a.IsDeleted == false && a.WhtTransReferenceNumber == request.WhtTransReferenceNumber
                                                      group a by new { b.MonthName, a.CreatedAt, a.TaxAgentUtin, a.TaxYear } into g
                                                      select new WithholdingDto
                                                      {
                                                          TaxAgentUtin = g.Key.TaxAgentUtin,
                                                          TaxYear = g.Key.TaxYear,
                                                          MonthName = g.Key.MonthName,
                                                          CreatedOn = Convert.ToDateTime(g.Key.CreatedAt.ToString("dd MMM yyyy hh:mm:ss tt", DateTimeFormatInfo.InvariantInfo)),

                                                      }).ToListAsync(cancellationToken);


                    if (withholdings.Any())
                    {
                        var firstWithholding = withholdings.FirstOrDefault();
                        var submittedDate = firstWithholding.CreatedOn;
                        var monthSubmitted = firstWithholding.MonthName;
                        // Agent, year and month come from the found record rather than the
                        // request, so the mail reflects what is stored under the reference.
                        BackgroundJob.Enqueue<ServiceScheduler>(x => x.SendReturnsAcknowledgedmentAsync(firstWithholding.TaxAgentUtin, $"{monthSubmitted}, {firstWithholding.TaxYear} Withholding Return Acknowledgement.", Convert.ToInt32(firstWithholding.TaxYear), submittedDate, $"{monthSubmitted}, {firstWithholding.TaxYear} Withholding Return."));
                        result.StatusId = 1;
                        result.Message = $"Transaction has been initiated successfully.";
                        return result;
                    }
                    else
                    {
                        result.StatusId = -1;
                        result.Message = $"Withholding not found";
                        return result;
                    }
                }
                else if (request.TypeOfReturn == ReturnTypes.FormAReturns.ToString())
                {
                    // The query selects Form A returns that are not deleted and not yet worked on
                    // for this agent. It does not filter by tax year, although the subject and
                    // body use request.TaxYear.
                    var existingReturns = await _employerFormAReturnsRepository.Get(x => x.IsDeleted == false && x.WorkedOn == false && x.TaxAgentUtin == request.TaxAgentUtin)
                    .ToListAsync().ConfigureAwait(false); ;
                    if (existingReturns.Any())
                    {
                        var firstReturn = existingReturns.FirstOrDefault();
                        DateTime submittedDate = firstReturn.CreatedAt;
                        BackgroundJob.Enqueue<ServiceScheduler>(x => x.SendReturnsAcknowledgedmentAsync(request.TaxAgentUtin, $"{request.TaxYear} Form A Return Acknowledgement.", request.TaxYear, submittedDate, $"{request.TaxYear} Form A Return."));
                        result.StatusId = 1;
                        result.Message = $"Transaction has been initiated successfully.";
                        return result;
                    }
                    else
                    {
                        result.StatusId = -1;
                        result.Message = $"FormA not found";
                        return result;
                    }
                }
                else
                {
                    // Reached when TypeOfReturn is set but matches none of the four handled return
                    // types. The message text is the same as for an empty type.
                    result.StatusId = -1;
                    result.Message = $"Type of return can not be null";
                    return result;
                }
            }
            else
            {
                result.StatusId = -1;
                result.Message = $"Type of return can not be null";
                return result;
            }
        }
        catch (Exception ex)
        {
            // Any failure in a query, a conversion or the enqueue lands here and is logged with
            // the exception. The caller receives only the generic infrastructure error, never a
            // partial MessageClass.
            _logger.LogError(ex, "Error occurred while Sending Returns Acknowledgedment Mail");
            return Errors.Infrastructure.DatabaseError("SendReturnsAcknowledgedmentMailQuery", "Unable to process request at this time.");
        }
    }


}
