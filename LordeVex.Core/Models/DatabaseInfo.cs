namespace LordeVex.Core.Models;

/// <summary>
/// Counts of CLR objects in a database, by object kind.
/// </summary>
public sealed class ClrObjectCounts
{
    public int Procedures { get; set; }
    public int ScalarFunctions { get; set; }
    public int TableFunctions { get; set; }
    public int Triggers { get; set; }
    public int Aggregates { get; set; }

    /// <summary>
    /// Recomputed on every read, so changing any single count updates Total and Any at once.
    /// </summary>
    public int Total => Procedures + ScalarFunctions + TableFunctions + Triggers + Aggregates;
    public bool Any => Total > 0;
}

/// <summary>
/// Database-level inventory and aggregates.
/// HasClrAssemblies is true when the database has any CLR objects.
/// </summary>
public sealed class DatabaseInfo
{
    public List<TableInfo> Tables { get; } = new();
    public List<ViewInfo> Views { get; } = new();
    public List<ProcedureInfo> Procedures { get; } = new();
    public List<FunctionInfo> Functions { get; } = new();
    /// <summary>
    /// Settable, unlike the lists, so a caller can swap in a freshly counted ClrObjectCounts.
    /// </summary>
    public ClrObjectCounts ClrObjects { get; set; } = new();
    /// <summary>
    /// Derived from ClrObjects, so it can't be set on its own and only turns true when some CLR
    /// count is above zero.
    /// </summary>
    public bool HasClrAssemblies => ClrObjects.Any;
    public bool HasLinkedServers { get; set; }
    public int TriggerCount { get; set; }
    public int UserDefinedTypeCount { get; set; }
    public ComplexityStatistics ComplexityStatistics { get; set; } = new();
}
