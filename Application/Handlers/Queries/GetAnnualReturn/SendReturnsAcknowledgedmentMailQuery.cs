/*
 * Carries WhtTransReferenceNumber, month, TaxAgentUtin, return type and an optional tax year,
 * answered with a MessageClass.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Queries.GetAnnualReturn;

public record SendReturnsAcknowledgedmentMailQuery(string WhtTransReferenceNumber, string Month, string TaxAgentUtin, string TypeOfReturn, int? TaxYear) : IQuery<MessageClass>;
