/*
 * Loads every document category without change tracking, sorted by CategoryName. Each one is
 * projected to a DocumentCategoryResponseDto carrying its Id, CategoryId, name and compulsory
 * flag. The results are returned as an in-memory IQueryable inside a Response, and because the
 * list is loaded first, further LINQ on the result runs in memory. Any exception is logged and
 * returned as a database error.
 */
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;
using Domain.Application.Entities.DocumentCategories;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.DocumentCategories;

internal sealed class GetDocumentCategoryQueryHandler(IUnitOfWork unitOfWork, ILogger<GetDocumentCategoryQueryHandler> logger)
    : IQueryHandler<GetDocumentCategoryQuery, Response<IQueryable<DocumentCategoryResponseDto>>>
{
    public async Task<ErrorOr<Response<IQueryable<DocumentCategoryResponseDto>>>> Handle(GetDocumentCategoryQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var categories = await unitOfWork.Set<DocumentCategory>().AsNoTracking()
                .OrderBy(x => x.CategoryName)
                .Select(x => new DocumentCategoryResponseDto { Id = x.Id, CategoryId = x.CategoryId, CategoryName = x.CategoryName, IsCompulsory = x.IsCompulsory })
                .ToListAsync(cancellationToken);

            return new Response<IQueryable<DocumentCategoryResponseDto>>(categories.AsQueryable());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while retrieving the document categories");
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
