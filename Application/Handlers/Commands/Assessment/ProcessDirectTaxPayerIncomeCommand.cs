/*
 * Commands for filing a direct or a dual income tax return from the same return model; both are
 * answered with the generated invoice details.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Commands.Assessment;

public record ProcessDirectTaxPayerIncomeCommand(DirectTaxPayerIncomeTaxReturnsViewModel Model) : ICommand<Response<GenerateInvoiceResponse>>;

public record ProcessTaxpayerDualTaxReturnCommand(DirectTaxPayerIncomeTaxReturnsViewModel Model) : ICommand<Response<GenerateInvoiceResponse>>;
