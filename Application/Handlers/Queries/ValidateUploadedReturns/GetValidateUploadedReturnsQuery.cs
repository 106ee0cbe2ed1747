/*
 * Asks whether a payer has already filed a return of a given type for a year and, where needed, a
 * month.
 */
using Application.Abstractions.Messaging;
using Application.Models;

namespace Application.Handlers.Queries.ValidateUploadedReturns;

public record GetValidateUploadedReturnsQuery(string payerUtin, string returnType, int? taxYear, int? monthId) : IQuery<ValidateUploadedReturnResponseDto>;
