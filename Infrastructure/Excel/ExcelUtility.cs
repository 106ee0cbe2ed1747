/*
 * Moves tabular data between spreadsheets, CSV text and ADO.NET DataTables, using NPOI's HSSF
 * classes for .xls and XSSF for every other extension. Reading turns each sheet into a DataTable
 * of strings: the sheet's first stored row supplies the columns, and CellText renders every cell
 * as text. Writing goes the other way, from a DataTable or, through reflection, from a list of
 * objects. Heading checks compare an uploaded heading row, position by position, with a template
 * table that has a ColumnName column. Smaller helpers check GTIN check digits, map MIME types, set
 * bulk-copy mappings and find duplicate values.
 */
using System.Data;
using System.Globalization;
using System.Text;
using Application.Abstractions.Data;
using Application.Abstractions.GenericRepository;
using Domain.Application.Entities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using SharedKernel;

namespace Infrastructure.Excel;

public sealed class ExcelUtility(IUnitOfWork unitOfWork) : IExcelUtility
{
    /// <summary>
    /// The unit of work is used only by ExcelStructure, for its database query.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork = unitOfWork;

    /// <summary>
    /// The list is first turned into a table whose columns follow T's readable public properties,
    /// so the header row shows the property names.
    /// </summary>
    public IWorkbook WriteExcelWithNPOI<T>(List<T> data, string extension) =>
        WriteExcelWithNPOI(ConvertListToDataTable(data), extension);

    public IWorkbook WriteExcelWithNPOI(DataTable dt, string extension)
    {
        // Only an extension of "xls", with or without a leading dot and in any case, picks the
        // legacy binary format; any other value, null included, produces .xlsx.
        IWorkbook workbook = IsXls(extension) ? new HSSFWorkbook() : new XSSFWorkbook();
        // A table with no name gives a sheet named Sheet1; CreateSafeSheetName replaces characters
        // that Excel forbids in sheet names and shortens names that are too long.
        ISheet sheet = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(string.IsNullOrWhiteSpace(dt.TableName) ? "Sheet1" : dt.TableName));
        // One date style is built per workbook and shared by every date cell, because a workbook
        // can hold only a limited number of cell styles.
        ICellStyle dateStyle = workbook.CreateCellStyle();
        dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");

        // Row 0 holds the column names, so DataTable row r is written to sheet row r + 1.
        IRow header = sheet.CreateRow(0);
        for (int c = 0; c < dt.Columns.Count; c++)
        {
            header.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);
        }

        for (int r = 0; r < dt.Rows.Count; r++)
        {
            IRow row = sheet.CreateRow(r + 1);
            for (int c = 0; c < dt.Columns.Count; c++)
            {
                ICell cell = row.CreateCell(c);
                object value = dt.Rows[r][c];
                switch (value)
                {
                    // Null and DBNull values leave the cell created but empty.
                    case null or DBNull:
                        break;
                    case bool b:
                        cell.SetCellValue(b);
                        break;
                    case DateTime d:
                        // Excel stores dates as serial numbers, so without the date style the cell
                        // would display as a plain number.
                        cell.SetCellValue(d);
                        cell.CellStyle = dateStyle;
                        break;
                    // Excel cells hold doubles, so every numeric type is converted; long, ulong
                    // and decimal values with more than about 15 significant digits are rounded on
                    // the way.
                    case sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal:
                        cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        break;
                    default:
                        // Any other type, such as a string, Guid or enum, is written as its
                        // invariant-culture text.
                        cell.SetCellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                        break;
                }
            }
        }

        return workbook;
    }

    public DataTable CSVToDataTable(Stream file)
    {
        var dt = new DataTable();
        // The reader detects a byte-order mark and otherwise assumes UTF-8; leaveOpen keeps the
        // caller's stream open after the reader is disposed.
        using var reader = new StreamReader(file, Encoding.UTF8, true, 4096, leaveOpen: true);
        List<List<string>> records = ParseCsv(reader.ReadToEnd());
        // Empty input gives a table with no columns and no rows.
        if (records.Count == 0)
        {
            return dt;
        }

        foreach (string heading in records[0])
        {
            // Headings become string columns; a repeated heading is renamed, so TIN, TIN gives TIN
            // and TIN_2 rather than a DataTable error.
            dt.Columns.Add(UniqueColumnName(dt, heading.Trim()));
        }

        foreach (List<string> record in records.Skip(1))
        {
            // Lines whose fields are all blank, such as ",,," or an empty line, add no row.
            if (record.All(string.IsNullOrWhiteSpace))
            {
                continue;
            }

            // Fields past the heading count are dropped, and a short record fills only the
            // leftmost columns, leaving the rest DBNull.
            dt.Rows.Add(record.Take(dt.Columns.Count).ToArray<object>());
        }

        return dt;
    }

    /// <summary>
    /// Both lists are compared position by position, ignoring case and surrounding spaces, and the
    /// first difference is reported with a 1-based position; StatusId 1 means the headings match.
    /// For expected Name, TIN: the actual headings name, TIN, "" pass; Name alone fails with
    /// missing 'TIN' at position 2; Name, TIN, Amount fails with unexpected 'Amount' at position 3.
    /// </summary>
    public MessageClass ValidateExcelHeaders(DataTable dtExcelStructure, List<string> headers)
    {
        // A null table, a table without a ColumnName column or one without rows always fails, so
        // an undefined template never passes.
        if (dtExcelStructure == null || !dtExcelStructure.Columns.Contains("ColumnName") || dtExcelStructure.Rows.Count == 0)
        {
            return Invalid("No column structure is defined for this template.");
        }

        List<string> expected = dtExcelStructure.Rows.Cast<DataRow>()
            .Select(r => Convert.ToString(r["ColumnName"], CultureInfo.InvariantCulture)?.Trim() ?? string.Empty)
            .ToList();
        List<string> actual = (headers ?? []).Select(h => h?.Trim() ?? string.Empty).ToList();
        // Trailing blank headings are removed, so empty cells after the last heading do not count
        // as extra columns.
        while (actual.Count > 0 && actual[^1].Length == 0)
        {
            actual.RemoveAt(actual.Count - 1);
        }

        for (int i = 0; i < expected.Count; i++)
        {
            // A blank heading in the middle of the row is reported as the expected heading missing
            // at that position.
            if (i >= actual.Count || actual[i].Length == 0)
            {
                return Invalid($"Missing column heading '{expected[i]}' at position {i + 1}.");
            }
            if (!string.Equals(actual[i], expected[i], StringComparison.OrdinalIgnoreCase))
            {
                return Invalid($"Invalid column heading '{actual[i]}' at position {i + 1}, expected '{expected[i]}'.");
            }
        }

        // This is reached only when every expected heading matched, so the first extra heading is
        // the one reported.
        if (actual.Count > expected.Count)
        {
            return Invalid($"Unexpected column heading '{actual[expected.Count]}' at position {expected.Count + 1}.");
        }

        return new MessageClass { StatusId = 1, Message = "Column headings are valid." };
    }

    public MessageClass ValidateUploadExcelHeadings(DataTable dtExcelStructure, IRow headerRow)
    {
        if (headerRow == null)
        {
            return Invalid("The sheet has no heading row.");
        }

        var formatter = new DataFormatter(CultureInfo.InvariantCulture);
        // The evaluator lets headings written as formulas be compared by their results.
        IFormulaEvaluator evaluator = headerRow.Sheet.Workbook.GetCreationHelper().CreateFormulaEvaluator();
        // LastCellNum is one past the last cell index, and -1 for a row with no cells; the clamp
        // turns that into an empty list, which fails on the first expected heading. Gaps between
        // cells read as empty strings.
        List<string> headers = Enumerable.Range(0, Math.Max((int)headerRow.LastCellNum, 0))
            .Select(c => CellText(headerRow.GetCell(c), formatter, evaluator))
            .ToList();

        return ValidateExcelHeaders(dtExcelStructure, headers);
    }

    public DataTable ConvertListToDataTable<T>(IList<T> data)
    {
        // The table is named after T and gets one column per readable, non-indexed public
        // property.
        var dt = new DataTable(typeof(T).Name);
        var properties = typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        foreach (var property in properties)
        {
            // Nullable property types are unwrapped because DataColumn does not accept
            // Nullable<T>; a null value is stored as DBNull instead.
            dt.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        }

        // A null list gives a table with columns but no rows; values are taken in the same
        // property order as the columns.
        foreach (T item in data ?? [])
        {
            dt.Rows.Add(properties.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
        }

        return dt;
    }

    public DataSet ConvertExcelImportToDataSet(FileStream file, string sFileExtension) =>
        ReadWorkbook(file, sFileExtension);

    public DataSet ConvertImportFromExcelToDataSet(string excelPath, string sFileExtension)
    {
        // FileShare.ReadWrite lets a file that another program holds open for writing still be
        // read; the stream is disposed once the workbook has been read.
        using var stream = new FileStream(excelPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return ReadWorkbook(stream, sFileExtension);
    }

    public DataSet ConvertExcelImportToDataSet(string excelPath, string sFileExtension) =>
        ConvertImportFromExcelToDataSet(excelPath, sFileExtension);

    /// <summary>
    /// The extension is matched without regard to case; a null path, a missing extension or an
    /// unknown one gives application/octet-stream.
    /// </summary>
    public string GetContentType(string path) =>
        Path.GetExtension(path ?? string.Empty).ToLowerInvariant() switch
        {
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".xls" => "application/vnd.ms-excel",
            ".csv" => "text/csv",
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".txt" => "text/plain",
            _ => "application/octet-stream"
        };

    public bool CheckValidGtin(string gtin)
    {
        // Only GTIN-8, -12, -13 and -14 lengths are accepted, and IsAsciiDigit rejects other
        // Unicode digits, so subtracting '0' always yields 0 to 9.
        if (gtin == null || gtin.Length is not (8 or 12 or 13 or 14) || !gtin.All(char.IsAsciiDigit))
        {
            return false;
        }

        // Weights alternate 3, 1, ... starting from the digit next to the check digit.
        int sum = 0;
        // weight = 4 - weight flips between 3 and 1. For 96385074 the digits 7, 0, 5, 8, 3, 6, 9,
        // read leftward, give 21 + 0 + 15 + 8 + 9 + 6 + 27 = 86.
        for (int i = gtin.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight)
        {
            sum += (gtin[i] - '0') * weight;
        }

        // Continuing the example, (10 - 6) % 10 = 4 matches the last digit; the outer modulo turns
        // a sum ending in 0 into check digit 0 rather than 10.
        return (10 - sum % 10) % 10 == gtin[^1] - '0';
    }

    public DataTable CreateDataTableFromList<T>(List<T> lstExcel) => ConvertListToDataTable(lstExcel);

    /// <summary>
    /// The sheet's first stored row is taken as the heading row; if GetRow finds no row there, it
    /// gives null and the no-heading-row message is returned.
    /// </summary>
    public MessageClass ValidateExcelUpload(DataTable excelStructure, ISheet uploadedSheet) =>
        uploadedSheet == null
            ? Invalid("The uploaded file has no sheet.")
            : ValidateUploadExcelHeadings(excelStructure, uploadedSheet.GetRow(uploadedSheet.FirstRowNum));

    public void DoSqlBulkCopyColumnMappings(SqlBulkCopy sqlBulkCopy, DataTable dataTable)
    {
        foreach (DataColumn column in dataTable.Columns)
        {
            // Each DataTable column maps to a destination column of the same name; once mappings
            // exist, SqlBulkCopy copies only mapped columns, and without any mappings it would
            // match columns by position.
            sqlBulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
        }
    }

    /// <summary>
    /// All three checks treat a null sheet and rows that were never created as empty;
    /// IsExcelSheetEmpty ignores the heading row and everything above it, while the other two start
    /// at row 0.
    /// </summary>
    public bool IsSheetEmpty(ISheet sheet) => AreAllRowsEmpty(sheet);

    public bool IsExcelSheetEmpty(ISheet sheet, int headerRowIndex = 0) => RowsAreBlank(sheet, headerRowIndex + 1);

    public bool AreAllRowsEmpty(ISheet sheet) => RowsAreBlank(sheet, 0);

    /// <summary>
    /// Rows are read without change tracking and ordered by ColumnPosition, and the query runs at
    /// once.
    /// </summary>
    public List<ExcelStructure> ExcelStructure(string excelName) =>
        _unitOfWork.Set<ExcelStructure>().AsNoTracking()
            .Where(x => x.ExcelName == excelName)
            .OrderBy(x => x.ColumnPosition)
            .ToList();

    /// <summary>
    /// Each listed column that exists is checked on its own, and names the table lacks are skipped.
    /// Values are trimmed, blanks are ignored and values are compared case-sensitively. Each
    /// duplicated value is returned once, even if it repeats in several columns: "123", " 123",
    /// "456" in TIN give ["123"].
    /// </summary>
    public List<string> FindDuplicatesValuesInColumn(DataTable dataTable, string[] columnNames) =>
        (columnNames ?? []).Where(dataTable.Columns.Contains)
            .SelectMany(column => dataTable.Rows.Cast<DataRow>()
                .Select(r => Convert.ToString(r[column], CultureInfo.InvariantCulture)?.Trim())
                .Where(v => !string.IsNullOrEmpty(v))
                .GroupBy(v => v)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key))
            .Distinct()
            .ToList();

    /// <summary>
    /// Every sheet adds a table, even a blank one, so table n matches sheet n; a sheet whose first
    /// stored row is blank keeps no columns or rows. All values are strings from CellText.
    /// </summary>
    private static DataSet ReadWorkbook(Stream stream, string extension)
    {
        using IWorkbook workbook = IsXls(extension) ? new HSSFWorkbook(stream) : new XSSFWorkbook(stream);
        var formatter = new DataFormatter(CultureInfo.InvariantCulture);
        IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
        var dataSet = new DataSet();

        for (int s = 0; s < workbook.NumberOfSheets; s++)
        {
            ISheet sheet = workbook.GetSheetAt(s);
            var dt = new DataTable(sheet.SheetName);
            dataSet.Tables.Add(dt);

            IRow header = sheet.GetRow(sheet.FirstRowNum);
            if (IsRowBlank(header))
            {
                continue;
            }

            var headings = Enumerable.Range(0, header.LastCellNum).Select(c => CellText(header.GetCell(c), formatter, evaluator)).ToList();
            // Columns run up to the last non-empty heading, and blank headings before it get a
            // positional name: headings TIN, "", Amount, "" give columns TIN, Column2 and Amount.
            int columnCount = headings.FindLastIndex(h => h.Length > 0) + 1;
            for (int c = 0; c < columnCount; c++)
            {
                dt.Columns.Add(UniqueColumnName(dt, headings[c].Length > 0 ? headings[c] : $"Column{c + 1}"));
            }

            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (IsRowBlank(row))
                {
                    continue;
                }

                // Blank rows are skipped, cells past the last heading column are ignored and
                // missing cells become empty strings.
                dt.Rows.Add(Enumerable.Range(0, columnCount).Select(c => CellText(row.GetCell(c), formatter, evaluator)).ToArray<object>());
            }
        }

        return dataSet;
    }

    private static string CellText(ICell cell, DataFormatter formatter, IFormulaEvaluator evaluator)
    {
        if (cell == null)
        {
            return string.Empty;
        }

        // General format shows long numbers (TINs, account numbers) in scientific notation.
        if (cell.CellType == CellType.Numeric && cell.CellStyle.DataFormat == 0)
        {
            // G15 prints up to 15 significant digits without an exponent, so 12345678901 stays
            // whole; a 16-digit value still comes out in exponent form.
            return cell.NumericCellValue.ToString("G15", CultureInfo.InvariantCulture);
        }

        try
        {
            // The formatter applies the cell's display format, so a date cell comes back as text
            // in that format; only failures on formula cells are caught, and other exceptions
            // still propagate.
            return formatter.FormatCellValue(cell, evaluator).Trim();
        }
        catch (Exception) when (cell.CellType == CellType.Formula)
        {
            // NPOI cannot evaluate every formula (external links, some functions), so fall back to
            // the result Excel cached when the file was saved.
            return cell.CachedFormulaResultType switch
            {
                CellType.Numeric => formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString()).Trim(),
                CellType.String => cell.StringCellValue.Trim(),
                CellType.Boolean => cell.BooleanCellValue ? "TRUE" : "FALSE",
                _ => string.Empty
            };
        }
    }

    /// <summary>
    /// Rows from firstRowIndex through LastRowNum are checked, with a negative index treated as 0;
    /// rows that were never created count as blank.
    /// </summary>
    private static bool RowsAreBlank(ISheet sheet, int firstRowIndex)
    {
        if (sheet == null)
        {
            return true;
        }

        for (int r = Math.Max(firstRowIndex, 0); r <= sheet.LastRowNum; r++)
        {
            if (!IsRowBlank(sheet.GetRow(r)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A row counts as blank when it is null or every stored cell is blank, whitespace text or a
    /// formula whose cached result is whitespace text. A numeric, boolean or error cell, even 0,
    /// counts as content, and a row with no cells is blank.
    /// </summary>
    private static bool IsRowBlank(IRow row) => row == null || row.Cells.All(cell => cell.CellType switch
    {
        CellType.Blank => true,
        CellType.String => string.IsNullOrWhiteSpace(cell.StringCellValue),
        CellType.Formula => cell.CachedFormulaResultType == CellType.String && string.IsNullOrWhiteSpace(cell.StringCellValue),
        _ => false
    });

    /// <summary>
    /// StatusId -1 marks a failed check, against 1 for success in ValidateExcelHeaders.
    /// </summary>
    private static MessageClass Invalid(string message) => new() { StatusId = -1, Message = message };

    private static bool IsXls(string extension) =>
        string.Equals(extension?.Trim().TrimStart('.'), "xls", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Suffixes start at 2 and go on until the name is free: a third TIN becomes TIN_3, and if the
    /// file already has a TIN_2 heading, the next TIN skips to TIN_3.
    /// </summary>
    private static string UniqueColumnName(DataTable dt, string name)
    {
        string unique = name;
        for (int n = 2; dt.Columns.Contains(unique); n++)
        {
            unique = $"{name}_{n}";
        }
        return unique;
    }

    /// <summary>
    /// Commas and line breaks separate fields only outside quotes. A quote toggles quoting wherever
    /// it appears, and a doubled quote inside quotes yields one quote character. CRLF, a lone CR
    /// and a lone LF each end a record. For x,"a""b" then CRLF then y, the records are [x, a"b] and
    /// [y].
    /// </summary>
    private static List<List<string>> ParseCsv(string text)
    {
        var records = new List<List<string>>();
        var record = new List<string>();
        var field = new StringBuilder();
        bool inQuotes = false;
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (ch == '"' && inQuotes && i + 1 < text.Length && text[i + 1] == '"')
            {
                field.Append('"');
                i++;
            }
            else if (ch == '"')
            {
                inQuotes = !inQuotes;
            }
            else if (inQuotes || (ch != ',' && ch != '\r' && ch != '\n'))
            {
                field.Append(ch);
            }
            else
            {
                record.Add(field.ToString());
                field.Clear();
                if (ch == ',')
                {
                    // A comma ends only the field, and the record stays open.
                    continue;
                }
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                records.Add(record);
                record = [];
            }
        }

        // The last record is kept when the text does not end in a line break; "a," gives the
        // record [a, ""], while a trailing newline adds nothing.
        if (field.Length > 0 || record.Count > 0)
        {
            record.Add(field.ToString());
            records.Add(record);
        }

        return records;
    }
}
