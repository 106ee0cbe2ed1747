/*
 * Fields for a new administrator account. A blank UserName makes the handler use Email instead.
 */
using Application.Abstractions.Messaging;
using SharedKernel;

namespace Application.Handlers.Commands.Users.CreateAdminUser;

public record CreateAdminUserCommand(string Email, string FirstName, string PhoneNumber, string UserName, string TypeId) : ICommand<MessageClass>;
