/*
 * Defines MediatR query and command contracts whose handlers return an ErrorOr, so each handler
 * gives back either a response or a list of errors.
 */
using ErrorOr;
using MediatR;

namespace Application.Abstractions.Messaging;

public interface IQuery<TResponse> : IRequest<ErrorOr<TResponse>>;

public interface IQueryHandler<in TQuery, TResponse> : IRequestHandler<TQuery, ErrorOr<TResponse>>
    where TQuery : IQuery<TResponse>;

public interface ICommand<TResponse> : IRequest<ErrorOr<TResponse>>;

public interface ICommandHandler<in TCommand, TResponse> : IRequestHandler<TCommand, ErrorOr<TResponse>>
    where TCommand : ICommand<TResponse>;
