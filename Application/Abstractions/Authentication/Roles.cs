/*
 * Names three roles as constants; All lists every one in a single array.
 */
namespace Application.Abstractions.Authentication;

public static class Roles
{
    public const string Admin = "Admin";
    public const string TaxAgent = "TaxAgent";
    public const string Individual = "Individual";

    public static readonly string[] All = [Admin, TaxAgent, Individual];
}
