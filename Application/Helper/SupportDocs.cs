/*
 * Saves each supporting file of an upload through IFileStore and builds an EmployerSupportDoc row
 * for it, stamped with the agent, year, return type and creator. The rows returned are not added
 * to any database set here.
 */
using Application.Abstractions.Files;
using Domain.Application.Entities;
using Domain.Enums;
using Microsoft.AspNetCore.Http;

namespace Application.Helper;

public static class SupportDocs
{
    // The files after the return sheet in an upload are its supporting documents.
    public static async Task<List<EmployerSupportDoc>> SaveAsync(IFileStore fileStore, IFormFileCollection attachedFiles, string folder, string taxAgentUtin,
        int? taxYear, ReturnTypes returnType, string documentName, string createdBy, CancellationToken cancellationToken)
    {
        var documents = new List<EmployerSupportDoc>();
        // A null file collection gives an empty list. Files are saved one after another, in upload
        // order.
        foreach (var document in attachedFiles?.Skip(1) ?? [])
        {
            // A supplied documentName is given to every document; otherwise each document takes
            // its file name without the extension.
            documents.Add(new EmployerSupportDoc
            {
                TaxAgentUtin = taxAgentUtin,
                TaxYear = taxYear,
                ReturnType = (int)returnType,
                DocumentName = documentName ?? Path.GetFileNameWithoutExtension(document.FileName),
                FilePath = await fileStore.SaveAsync(document, folder, cancellationToken),
                FileName = Path.GetFileName(document.FileName),
                CreatedBy = createdBy,
                IsDeleted = false
            });
        }

        return documents;
    }
}
