// Stand-in for the DevExtreme.AspNet.Data grid library (not served by the package registry):
// applies the grid's filter, sort, skip, take and total count to the rows in memory.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using DevExtreme.AspNet.Data.ResponseModel;

namespace DevExtreme.AspNet.Data;

public static class DataSourceLoader
{
    public static LoadResult Load<T>(IEnumerable<T> source, DataSourceLoadOptionsBase options)
    {
        // Unlike the library, which applies filter, sort and paging as expression trees on the
        // IQueryable so that a database provider can run them as one query, this stub first copies
        // every row of the source into a list and does every later step in memory, reading
        // properties through reflection.
        IEnumerable<T> rows = source.ToList();
        if (options?.Filter is { Count: > 0 } filter)
        {
            var criteria = Normalize(filter);
            rows = rows.Where(row => Matches(row, (IList)criteria)).ToList();
        }

        var result = new LoadResult();
        if (options?.RequireTotalCount == true)
        {
            result.totalCount = rows.Count();
        }

        IOrderedEnumerable<T> ordered = null;
        foreach (var sort in options?.Sort ?? [])
        {
            Func<T, object> key = row => Value(row, sort.Selector);
            ordered = ordered is null
                ? (sort.Desc ? rows.OrderByDescending(key, Comparer<object>.Default) : rows.OrderBy(key, Comparer<object>.Default))
                : (sort.Desc ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
        }

        rows = ordered ?? rows;
        if (options?.Skip > 0)
        {
            rows = rows.Skip(options.Skip);
        }

        if (options?.Take > 0)
        {
            rows = rows.Take(options.Take);
        }

        result.data = rows.ToList();
        return result;
    }

    // JSON arrays arrive as JsonElement; turn them into lists and plain values.
    private static object Normalize(object value) => value switch
    {
        JsonElement { ValueKind: JsonValueKind.Array } e => e.EnumerateArray().Select(x => Normalize(x)).ToList(),
        JsonElement { ValueKind: JsonValueKind.String } e => e.GetString(),
        JsonElement { ValueKind: JsonValueKind.Number } e => e.GetDecimal(),
        JsonElement { ValueKind: JsonValueKind.True } => true,
        JsonElement { ValueKind: JsonValueKind.False } => false,
        JsonElement => null,
        IList list => list.Cast<object>().Select(Normalize).ToList(),
        _ => value
    };

    private static bool Matches(object row, IList criteria)
    {
        if (criteria.Count > 0 && criteria[0] is IList)
        {
            bool? result = null;
            var joinAnd = true;
            foreach (var part in criteria)
            {
                if (part is string op)
                {
                    joinAnd = !op.Equals("or", StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                var matched = Matches(row, (IList)part);
                result = result is null ? matched : joinAnd ? result.Value && matched : result.Value || matched;
            }

            return result ?? true;
        }

        if (criteria.Count == 2 && "!".Equals(criteria[0]))
        {
            return !Matches(row, (IList)criteria[1]);
        }

        var field = (string)criteria[0];
        var operation = criteria.Count == 2 ? "=" : ((string)criteria[1]).ToLowerInvariant();
        var expected = criteria[^1];
        var actual = Value(row, field);
        var text = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty;
        var wanted = Convert.ToString(expected, CultureInfo.InvariantCulture) ?? string.Empty;
        return operation switch
        {
            "contains" => text.Contains(wanted, StringComparison.OrdinalIgnoreCase),
            "notcontains" => !text.Contains(wanted, StringComparison.OrdinalIgnoreCase),
            "startswith" => text.StartsWith(wanted, StringComparison.OrdinalIgnoreCase),
            "endswith" => text.EndsWith(wanted, StringComparison.OrdinalIgnoreCase),
            "=" => Compare(actual, expected) == 0,
            "<>" => Compare(actual, expected) != 0,
            ">" => Compare(actual, expected) > 0,
            ">=" => Compare(actual, expected) >= 0,
            "<" => Compare(actual, expected) < 0,
            "<=" => Compare(actual, expected) <= 0,
            _ => throw new NotSupportedException($"Filter operation '{operation}' is not supported.")
        };
    }

    private static int Compare(object actual, object expected)
    {
        if (actual is null || expected is null)
        {
            return actual is null && expected is null ? 0 : actual is null ? -1 : 1;
        }

        if (expected is decimal number && actual is IConvertible and not string and not DateTime)
        {
            return Convert.ToDecimal(actual, CultureInfo.InvariantCulture).CompareTo(number);
        }

        if (actual is DateTime date && expected is string dateText)
        {
            return date.CompareTo(DateTime.Parse(dateText, CultureInfo.InvariantCulture));
        }

        if (actual is bool flag && expected is bool wanted)
        {
            return flag.CompareTo(wanted);
        }

        return string.Compare(Convert.ToString(actual, CultureInfo.InvariantCulture), Convert.ToString(expected, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
    }

    private static object Value(object row, string field) =>
        row?.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(row);
}
