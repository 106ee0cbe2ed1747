/*
 * Reads an uploaded spreadsheet through IExcelUtility and returns a DataTable only when its
 * headings pass the template check and it has rows. The DataRow extensions then read cells as
 * trimmed text or as invariant-culture numbers.
 */
using System.Data;
using System.Globalization;
using Application.Abstractions.GenericRepository;
using ErrorOr;

namespace Application.Helper;

public static class ExcelImport
{
    // Reads the first sheet of a saved upload once its headings match the template's ExcelStructure rows.
    public static ErrorOr<DataTable> ReadChecked(IExcelUtility excelUtility, string path, string templateName)
    {
        var table = excelUtility.ConvertImportFromExcelToDataSet(path, Path.GetExtension(path)).Tables[0];
        var structure = excelUtility.ConvertListToDataTable(excelUtility.ExcelStructure(Path.GetFileNameWithoutExtension(templateName)));
        var headings = excelUtility.ValidateExcelHeaders(structure, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList());
        // A StatusId other than 1 means the headings failed, and the utility's message becomes the
        // validation error.
        if (headings.StatusId != 1)
        {
            return Error.Validation("Upload.Headings", headings.Message);
        }

        return table.Rows.Count == 0 ? Error.Validation("Upload.Empty", "The uploaded sheet has no rows.") : table;
    }

    /// <summary>
    /// A missing column, a null cell or a blank cell gives null rather than an empty string.
    /// </summary>
    public static string Text(this DataRow row, string column) =>
        row.Table.Columns.Contains(column) && !string.IsNullOrWhiteSpace(row[column]?.ToString()) ? row[column].ToString().Trim() : null;

    /// <summary>
    /// Parsing uses the invariant culture, so "1,500.50" reads as 1500.50. Text that is not a
    /// number gives null.
    /// </summary>
    public static decimal? Number(this DataRow row, string column) =>
        decimal.TryParse(row.Text(column), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : null;
}
