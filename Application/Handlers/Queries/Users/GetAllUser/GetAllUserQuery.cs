/*
 * Defines the paged all-users query and the parameterless query for self-service users.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Application.Models.UserDto;

namespace Application.Handlers.Queries.Users.GetAllUser;

public class GetAllUserQuery : IQuery<Response<IQueryable<ApplicationUserDto>>>
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

public record GetAllSelfServiceUserQuery : IQuery<List<ApplicationUserDto>>;
