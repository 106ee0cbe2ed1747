/*
 * Calls onError with all errors when the result failed, and onValue with the value otherwise.
 */
using ErrorOr;

namespace Web.Api.Extensions;

public static class ResultExtensions
{
    public static IResult MatchWithValue<T>(this ErrorOr<T> result, Func<T, IResult> onValue, Func<List<Error>, IResult> onError) =>
        result.IsError ? onError(result.Errors) : onValue(result.Value);
}
