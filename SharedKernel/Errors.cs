/*
 * Thin wrappers over ErrorOr's Error factories, grouped by area, so each error keeps its type; a
 * database error is reported as a Failure, which is none of the Common types.
 */
using ErrorOr;

namespace SharedKernel;

public static class Errors
{
    public static class Common
    {
        public static Error NotFound(string code, string description) => Error.NotFound(code, description);
        public static Error Validation(string code, string description) => Error.Validation(code, description);
        public static Error Conflict(string code, string description) => Error.Conflict(code, description);
        public static Error Unauthorized(string code, string description) => Error.Unauthorized(code, description);
    }

    public static class Infrastructure
    {
        public static Error DatabaseError(string code, string description) => Error.Failure(code, description);
    }
}
