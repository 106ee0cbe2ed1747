/*
 * Declares the contract for spreadsheet and CSV handling: building NPOI workbooks from lists or
 * DataTables, reading uploaded files into DataTable or DataSet, checking headers and empty sheets,
 * and preparing SqlBulkCopy column mappings.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Domain.Application.Entities;
using Microsoft.Data.SqlClient;
using NPOI.SS.UserModel;
using SharedKernel;

namespace Application.Abstractions.GenericRepository;

public interface IExcelUtility
{
    IWorkbook WriteExcelWithNPOI<T>(List<T> data, string extension);

    IWorkbook WriteExcelWithNPOI(DataTable dt, string extension);

    DataTable CSVToDataTable(Stream file);

    MessageClass ValidateExcelHeaders(DataTable dtExcelStructure, List<string> headers);

    MessageClass ValidateUploadExcelHeadings(DataTable dtExcelStructure, IRow headerRow);

    DataTable ConvertListToDataTable<T>(IList<T> data);

    /// <summary>
    /// An overload of the same name takes a path instead of an open FileStream.
    /// </summary>
    DataSet ConvertExcelImportToDataSet(FileStream file, string sFileExtension);

    DataSet ConvertImportFromExcelToDataSet(string excelPath, string sFileExtension);

    DataSet ConvertExcelImportToDataSet(string excelPath, string sFileExtension);

    string GetContentType(string path);

    bool CheckValidGtin(string gtin);

    DataTable CreateDataTableFromList<T>(List<T> lstExcel);

    MessageClass ValidateExcelUpload(DataTable excelStructure, ISheet uploadedSheet);

    /// <summary>
    /// Returns nothing, so any mappings are applied to the passed SqlBulkCopy instance.
    /// </summary>
    void DoSqlBulkCopyColumnMappings(SqlBulkCopy sqlBulkCopy, DataTable dataTable);

    bool IsSheetEmpty(ISheet sheet);

    /// <summary>
    /// The header row index defaults to 0 when callers omit it.
    /// </summary>
    bool IsExcelSheetEmpty(ISheet sheet, int headerRowIndex = 0);

    bool AreAllRowsEmpty(ISheet sheet);

    List<ExcelStructure> ExcelStructure(string excelName);

    /// <summary>
    /// Accepts several column names at once and returns the results as strings.
    /// </summary>
    List<string> FindDuplicatesValuesInColumn(DataTable dataTable, string[] columnNames);
}
