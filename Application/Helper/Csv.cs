/*
 * Joins values into one CSV line, quoting any value that holds a comma, quote or line break and
 * doubling its quotes.
 */
namespace Application.Helper;

public static class Csv
{
    public static string Line(IEnumerable<string> values) => string.Join(",", values.Select(Escape));

    private static string Escape(string value) =>
        value is not null && value.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
}
