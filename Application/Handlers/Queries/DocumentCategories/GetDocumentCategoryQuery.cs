/*
 * A parameterless request for every document category, sorted by name by its handler.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models;

namespace Application.Handlers.Queries.DocumentCategories;

public record GetDocumentCategoryQuery : IQuery<Response<IQueryable<DocumentCategoryResponseDto>>>;
