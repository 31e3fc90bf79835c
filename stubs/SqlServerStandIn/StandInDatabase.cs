// A stand-in for SQL Server that lets LordeVex run where there is none: the content of its
// database, read from a JSON file.
using System.Text.Json;

namespace LordeVex.Stubs.SqlServerStandIn;

/// <summary>
/// An ordered list of result sets. A batch is answered by the first whose query text occurs in
/// it, compared case-insensitively.
/// </summary>
public sealed class StandInDatabase
{
    public List<StandInResultSet> ResultSets { get; set; } = new();

    public static StandInDatabase Load(string path) =>
        JsonSerializer.Deserialize<StandInDatabase>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
        ?? throw new InvalidDataException($"No database in '{path}'.");

    public StandInResultSet? Find(string batch) =>
        ResultSets.FirstOrDefault(r => batch.Contains(r.Query, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// One result set: its columns (types int, bigint, bit or nvarchar) and rows of JSON values, null
/// for NULL.
/// </summary>
public sealed class StandInResultSet
{
    public string Query { get; set; } = string.Empty;
    public List<StandInColumn> Columns { get; set; } = new();
    public List<List<JsonElement>> Rows { get; set; } = new();
}

/// <summary>
/// A result column's name and SQL type.
/// </summary>
public sealed class StandInColumn
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = "nvarchar";
}
