/*
 * Turns ErrorOr errors into an HTTP problem response: the first error picks the status code and
 * supplies the title and detail, while every error's code and description is listed under an
 * errors extension.
 */
using ErrorOr;
using Microsoft.AspNetCore.Http;

namespace Application.Abstractions.ExceptionHandlers;

public static class CustomResults
{
    public static IResult Problem<T>(this ErrorOr<T> result) => Problem(result.Errors);

    public static IResult Problem(Error error) => Problem([error]);

    public static IResult Problem(List<Error> errors)
    {
        // Callers must pass at least one error, since an empty list makes this index throw; a list
        // of Validation then NotFound gives 400.
        var error = errors[0];
        var statusCode = error.Type switch
        {
            ErrorType.Validation => StatusCodes.Status400BadRequest,
            ErrorType.NotFound => StatusCodes.Status404NotFound,
            ErrorType.Conflict => StatusCodes.Status409Conflict,
            ErrorType.Unauthorized => StatusCodes.Status401Unauthorized,
            ErrorType.Forbidden => StatusCodes.Status403Forbidden,
            _ => StatusCodes.Status500InternalServerError
        };

        return Results.Problem(
            title: error.Code,
            detail: error.Description,
            statusCode: statusCode,
            extensions: new Dictionary<string, object> { ["errors"] = errors.Select(e => new { e.Code, e.Description }) });
    }
}
