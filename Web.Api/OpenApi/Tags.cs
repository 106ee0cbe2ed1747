/*
 * OpenAPI tag names for grouping endpoints; each value equals its field name.
 */
namespace Web.Api.OpenApi;

public static class Tags
{
    public const string AdminReturns = "AdminReturns";
    public const string AnnualReturns = "AnnualReturns";
    public const string Assessment = "Assessment";
    public const string Returns = "Returns";
}
