/*
 * Names the transaction type whose active fiscal periods are returned; it must not be blank.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities;

namespace Application.Handlers.Queries.FiscalPeriods;

public record GetFiscalPeriodQuery(string TransType) : IQuery<Response<IQueryable<FiscalPeriod>>>;
