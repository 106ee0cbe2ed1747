/*
 * Returns every user, ordered by email, as a query that has not run yet. It only runs when the
 * caller enumerates it. The request's page fields are not read.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.UserDto;
using Domain.Application.Entities.Users;
using ErrorOr;
using Microsoft.AspNetCore.Identity;

namespace Application.Handlers.Queries.Users.GetAllUser;

internal sealed class GetAllUserQueryHandler(UserManager<User> userManager)
    : IQueryHandler<GetAllUserQuery, Response<IQueryable<ApplicationUserDto>>>
{
    // The endpoint pages these rows in the database with the grid's skip and take, so they are not paged here.
    public Task<ErrorOr<Response<IQueryable<ApplicationUserDto>>>> Handle(GetAllUserQuery request, CancellationToken cancellationToken) =>
        Task.FromResult<ErrorOr<Response<IQueryable<ApplicationUserDto>>>>(
            Response<IQueryable<ApplicationUserDto>>.Success(ToDto(userManager.Users.OrderBy(u => u.Email))));

    /// <summary>
    /// This is a Select on a query, so EF Core reads only these columns. Changing it changes both
    /// the all-users list and the self-service list.
    /// </summary>
    internal static IQueryable<ApplicationUserDto> ToDto(IQueryable<User> users) => users.Select(u => new ApplicationUserDto
    {
        Id = u.Id,
        Email = u.Email,
        FirstName = u.FirstName,
        LastName = u.LastName,
        PayerUtin = u.PayerUtin,
        PhoneNumber = u.PhoneNumber,
        IsAccountActivated = u.IsAccountActivated
    });
}
