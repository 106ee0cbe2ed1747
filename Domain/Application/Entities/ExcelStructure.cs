/*
 * One expected column of a named upload template, with its 1-based position.
 */
namespace Domain.Application.Entities;

public class ExcelStructure
{
    public int Row_ID { get; set; }
    public string ExcelName { get; set; }
    public string ColumnName { get; set; }
    public int ColumnPosition { get; set; }
}
