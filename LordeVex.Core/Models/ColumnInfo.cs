namespace LordeVex.Core.Models;

/// <summary>
/// A table column. MaxLength is in characters, -1 for MAX; for datetime2, time and datetimeoffset
/// Precision holds the fractional-second digits.
/// </summary>
public class ColumnInfo
{
    public string ColumnName { get; set; } = string.Empty;
    public string DataType { get; set; } = string.Empty;
    public int? MaxLength { get; set; }
    public int? Precision { get; set; }
    public int? Scale { get; set; }
    public bool IsNullable { get; set; }
    public bool IsComputed { get; set; }
    public int? ColumnId { get; set; }
}
