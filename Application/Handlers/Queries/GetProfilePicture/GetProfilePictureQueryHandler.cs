/*
 * Returns the ProfilePicture string of the first user whose TaxPayerReferenceNo equals the
 * request's value. A blank reference number is rejected before any database call. An unmatched
 * number gives NotFound, and exceptions are logged and returned as a database error.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.GetProfilePicture;

internal sealed class GetProfilePictureQueryHandler(UserManager<User> userManager, ILogger<GetProfilePictureQueryHandler> logger)
    : IQueryHandler<GetProfilePictureQuery, Response<string>>
{
    public async Task<ErrorOr<Response<string>>> Handle(GetProfilePictureQuery request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.taxPayerRefNo))
        {
            return Errors.Common.Validation("Users.TaxPayerRefNoMissing", "The taxpayer reference number is required.");
        }

        try
        {
            // The match is an equality on the reference number; if several users share it,
            // whichever row the database returns first is used.
            var user = await userManager.Users.FirstOrDefaultAsync(u => u.TaxPayerReferenceNo == request.taxPayerRefNo, cancellationToken);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", "No payer has this reference number.");
            }

            // The stored picture value is returned as it is, including when it is null.
            return Response<string>.Success(user.ProfilePicture);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while reading the picture of payer {TaxPayerRefNo}", request.taxPayerRefNo);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
