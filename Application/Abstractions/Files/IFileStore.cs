/*
 * Saves uploads under a folder, returning a path that OpenRead reopens.
 */
using Microsoft.AspNetCore.Http;

namespace Application.Abstractions.Files;

public interface IFileStore
{
    Task<string> SaveAsync(IFormFile file, string folder, CancellationToken cancellationToken = default);

    Stream OpenRead(string path);
}
