/*
 * Loads a user through the repository's GetByIdAsync and copies six profile fields into a
 * UserResponse. An unknown id gives NotFound with the id in the message. Exceptions are logged and
 * returned as a database error.
 */
using Application.Abstractions.EntityRepositories.Users;
using Application.Abstractions.Messaging;
using ErrorOr;
using Microsoft.Extensions.Logging;
using SharedKernel;

namespace Application.Handlers.Queries.Users.GetById;

internal sealed class GetUserByIdQueryHandler(IUserRespository userRepository, ILogger<GetUserByIdQueryHandler> logger)
    : IQueryHandler<GetUserByIdQuery, UserResponse>
{
    public async Task<ErrorOr<UserResponse>> Handle(GetUserByIdQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var user = await userRepository.GetByIdAsync(request.UserId);
            if (user is null)
            {
                return Errors.Common.NotFound("Users.NotFound", $"No user has the id {request.UserId}.");
            }

            return new UserResponse
            {
                Id = user.Id,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                PayerUtin = user.PayerUtin,
                PhoneNumber = user.PhoneNumber
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while reading user {UserId}", request.UserId);
            return Errors.Infrastructure.DatabaseError(string.Empty, "Failed to process request");
        }
    }
}
