/*
 * Saves an uploaded form file under the configured upload folder and returns its full path;
 * OpenRead reads such a path back.
 */
using Application.Abstractions.Files;
using Application.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Infrastructure.Files;

public sealed class FileStore(IOptions<AppSettings> options) : IFileStore
{
    public async Task<string> SaveAsync(IFormFile file, string folder, CancellationToken cancellationToken = default)
    {
        var directory = Directory.CreateDirectory(Path.Combine(options.Value.UploadFolder, folder)).FullName;
        // The 32-digit Guid prefix keeps same-named uploads from overwriting each other, and
        // GetFileName drops any folder part of the client's file name.
        var path = Path.Combine(directory, $"{Guid.NewGuid():N}_{Path.GetFileName(file.FileName)}");
        await using var stream = File.Create(path);
        await file.CopyToAsync(stream, cancellationToken);
        return path;
    }

    public Stream OpenRead(string path) => File.OpenRead(path);
}
