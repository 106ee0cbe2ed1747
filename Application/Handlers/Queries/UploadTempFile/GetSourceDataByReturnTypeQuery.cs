/*
 * Asks for the rows of one uploaded batch of a return type for a payer UTIN.
 */
using Application.Abstractions.Messaging;
using Application.Helper;

namespace Application.Handlers.Queries.UploadTempFile;

public record GetSourceDataByReturnTypeQuery(string returnType, string batchId, string payerUtin) : IQuery<Response<IQueryable<object>>>;
