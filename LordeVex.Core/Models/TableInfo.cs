namespace LordeVex.Core.Models;

/// <summary>
/// A scanned table with its columns, the names of its indexes and constraints, and its row count.
/// </summary>
public class TableInfo
{
    public string Schema { get; set; } = string.Empty;
    public string Table { get; set; } = string.Empty;
    public List<ColumnInfo> Columns { get; set; } = new();
    public List<string> Indexes { get; set; } = new();
    public List<string> Constraints { get; set; } = new();
    public long RowCount { get; set; }
}
