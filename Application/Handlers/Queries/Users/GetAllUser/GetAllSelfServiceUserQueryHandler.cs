/*
 * Lists users who hold the TaxAgent or Individual role, ordered by email, using the
 * ApplicationUserDto projection shared with GetAllUserQueryHandler. Role membership is found by
 * joining user-role links to roles on RoleId and keeping matching role names. Exceptions are
 * logged and returned as a database error.
 */
using Application.Abstractions.Authentication;
using Application.Abstractions.Data;
using Application.Abstractions.Messaging;
using Application.Models.UserDto;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Users.GetAllUser;

// Self-service users are the payers (tax agents and individuals), not the tax office's staff.
internal sealed class GetAllSelfServiceUserQueryHandler(IUnitOfWork unitOfWork, ILogger<GetAllSelfServiceUserQueryHandler> logger)
    : IQueryHandler<GetAllSelfServiceUserQuery, List<ApplicationUserDto>>
{
    public async Task<ErrorOr<List<ApplicationUserDto>>> Handle(GetAllSelfServiceUserQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // payerUserIds is not run separately. The Contains inside the user filter makes EF
            // Core fold it into one SQL query, and a user holding both roles still appears once
            // because the filter is on users.
            var payerUserIds = unitOfWork.Set<IdentityUserRole<string>>()
                .Join(unitOfWork.Set<IdentityRole>(), ur => ur.RoleId, r => r.Id, (ur, r) => new { ur.UserId, r.Name })
                .Where(x => x.Name == Roles.TaxAgent || x.Name == Roles.Individual)
                .Select(x => x.UserId);
            return await GetAllUserQueryHandler.ToDto(unitOfWork.Set<User>().Where(u => payerUserIds.Contains(u.Id)).OrderBy(u => u.Email))
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while listing self-service users");
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
