/*
 * Numeric codes for the four return kinds, starting at 1.
 */
namespace Domain.Enums;

public enum ReturnTypes
{
    Annual = 1,
    Monthly = 2,
    FormAReturns = 3,
    Withholding = 4
}
