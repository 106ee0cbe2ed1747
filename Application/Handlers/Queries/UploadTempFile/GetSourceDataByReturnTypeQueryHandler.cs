/*
 * Returns the rows of one uploaded batch for a given return type. The type must be a ReturnTypes
 * name. Annual, Monthly and FormAReturns read their staging tables through the generic Staged
 * helper. Any other valid name reads filed withholding returns whose WhtTransReferenceNumber is
 * the batch id. Rows are matched on batch and payer UTIN, ordered by Id, and read without change
 * tracking. They come back as plain objects in an in-memory IQueryable. An unknown type is a
 * validation error, and exceptions are logged as a database error with the code "SourceData".
 */
using Application.Abstractions.Data;
using Application.Abstractions.EntityRepositories.Returns;
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities;
using Domain.Application.Entities.BaseModels;
using Domain.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.UploadTempFile;

internal sealed class GetSourceDataByReturnTypeQueryHandler : IQueryHandler<GetSourceDataByReturnTypeQuery, Response<IQueryable<object>>>
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IWithholdingReturnRepository _withholdingReturnRepository;
    private readonly ILogger<GetSourceDataByReturnTypeQueryHandler> _logger;

    public GetSourceDataByReturnTypeQueryHandler(IUnitOfWork unitOfWork, IWithholdingReturnRepository withholdingReturnRepository, ILogger<GetSourceDataByReturnTypeQueryHandler> logger)
    {
        _unitOfWork = unitOfWork;
        _withholdingReturnRepository = withholdingReturnRepository;
        _logger = logger;
    }

    public async Task<ErrorOr<Response<IQueryable<object>>>> Handle(GetSourceDataByReturnTypeQuery request, CancellationToken cancellationToken)
    {
        // The check is an exact, case-sensitive name match, so "annual" is rejected while "Annual"
        // passes.
        if (!Enum.GetNames<ReturnTypes>().Contains(request.returnType))
        {
            return Errors.Common.Validation("SourceData.ReturnType", $"Unknown return type '{request.returnType}'.");
        }

        try
        {
            // The default arm takes every valid name other than the three listed, so a new
            // ReturnTypes member would also be read from the withholding table.
            var rows = request.returnType switch
            {
                nameof(ReturnTypes.Annual) => await Staged<EmployerAnnualReturnsTemp>(request, cancellationToken),
                nameof(ReturnTypes.Monthly) => await Staged<EmployerMonthlyReturnsTemp>(request, cancellationToken),
                nameof(ReturnTypes.FormAReturns) => await Staged<EmployerFormAReturnsTemp>(request, cancellationToken),
                // Withholding rows are filed without staging; their WhtTransReferenceNumber is the upload's batch.
                _ => (await _withholdingReturnRepository
                    .Get(x => x.WhtTransReferenceNumber == request.batchId && x.TaxAgentUtin == request.payerUtin && x.IsDeleted != true)
                    .OrderBy(x => x.Id)
                    .AsNoTracking()
                    .ToListAsync(cancellationToken)).Cast<object>().ToList()
            };

            return Response<IQueryable<object>>.Success(rows.AsQueryable());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while retrieving the {ReturnType} rows of batch {BatchId}", request.returnType, request.batchId);
            return Errors.Infrastructure.DatabaseError("SourceData", "Failed to process request");
        }
    }

    /// <summary>
    /// The BaseModel constraint gives every staging type the BatchId, TaxAgentUtin and Id used in
    /// the filter and ordering.
    /// </summary>
    private async Task<List<object>> Staged<T>(GetSourceDataByReturnTypeQuery request, CancellationToken cancellationToken)
        where T : BaseModel
    {
        var rows = await _unitOfWork.Set<T>()
            .Where(x => x.BatchId == request.batchId && x.TaxAgentUtin == request.payerUtin)
            .OrderBy(x => x.Id)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
        // Casting to object lets every arm of the switch produce the same List<object> type.
        return rows.Cast<object>().ToList();
    }
}
