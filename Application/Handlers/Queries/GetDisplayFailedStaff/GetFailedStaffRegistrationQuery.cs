/*
 * Takes no parameters; the caller's identity alone decides which failed staff registrations come
 * back.
 */
using Application.Abstractions.Messaging;
using Application.Helper;
using Domain.Application.Entities.Employee;

namespace Application.Handlers.Queries.GetDisplayFailedStaff;

public record GetFailedStaffRegistrationQuery : IQuery<Response<IQueryable<EmployeeRegistrationFailedTransaction>>>;
