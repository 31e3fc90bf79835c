/*
 * Maps complexity rule names to a fixed impact level, a long description and an optional short
 * summary, and returns a generic Low-impact entry for any name it does not hold. The keys repeat
 * the RuleName strings of the rule classes, plus the "Encrypted module" entry that
 * ComplexityCalculator adds. Renaming a rule without renaming its key here silently drops that
 * rule to the fallback.
 */
namespace LordeVex.Core.Rules;

/// <summary>
/// Static lookup table providing impact metadata for each rule that has a dedicated HTML driver card.
/// </summary>
public static class DriverCatalog
{
    /// <summary>
    /// Impact is free text such as "High", "Medium" or "Low". ShortSummary stays null unless a
    /// catalogue entry supplies it, so callers must handle null for fallback entries. A fallback is
    /// a new record on each call: Get("Foo") gives Low with the description "Foo may require
    /// attention during migration."
    /// </summary>
    public sealed record DriverMeta(string Impact, string Description, string? ShortSummary = null);

    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "cursor usage" finds the "Cursor Usage" entry. The
    /// dictionary is filled once at type initialisation, and Get returns the shared records stored
    /// in it.
    /// </summary>
    private static readonly Dictionary<string, DriverMeta> Catalog = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CLR EXTERNAL NAME"] = new DriverMeta(
            "High",
            "CLR-backed objects have no Snowflake equivalent and must be fully rewritten as JavaScript, Python, or Java UDFs.",
            "CLR objects have no Snowflake equivalent and must be fully rewritten."),
        ["Linked Server Access"] = new DriverMeta(
            "High",
            "Linked server queries require architectural redesign using Snowflake data sharing, external tables, or ETL pipelines.",
            "Linked servers require architectural redesign for Snowflake."),
        ["Cross-Database Reference"] = new DriverMeta(
            "High",
            "Cross-database references must be resolved through Snowflake data sharing or ETL pipeline redesign before migration.",
            "Cross-database references increase integration complexity."),
        ["Cursor Usage"] = new DriverMeta(
            "High",
            "Cursor-based row-by-row processing must be rewritten using set-based SQL idioms supported by Snowflake.",
            "Row-by-row cursor logic must be replaced with set-based SQL."),
        ["MERGE Statement"] = new DriverMeta(
            "High",
            "SQL Server MERGE semantics differ from Snowflake; each MERGE statement requires individual validation and testing.",
            "MERGE statements and dynamic SQL add technical complexity."),
        ["TRY...CATCH Block"] = new DriverMeta(
            "Medium",
            "SQL Server TRY/CATCH error handling differs from Snowflake; logic must be adapted or replaced with Snowflake-compatible error handling.",
            "SQL Server error handling must be adapted for Snowflake."),
        ["RAISERROR/THROW"] = new DriverMeta(
            "Medium",
            "Custom error-raising must be redesigned for Snowflake's error-handling model.",
            "Custom error-raising requires redesign for Snowflake."),
        ["XML Processing"] = new DriverMeta(
            "Medium",
            "SQL Server XML functions have no direct Snowflake equivalents; parsing and serialisation logic requires rewriting.",
            "XML functions have no direct Snowflake equivalents."),
        ["Temp Table Usage"] = new DriverMeta(
            "Medium",
            "Temporary tables should be replaced with CTEs, transient tables, or staging objects in Snowflake.",
            "Temporary tables should be replaced with CTEs or transient tables."),
        ["Encrypted module"] = new DriverMeta(
            "Medium",
            "Encrypted modules cannot be inspected; source definitions must be obtained before migration can begin.",
            "Encrypted modules cannot be inspected before migration."),
    };

    /// <summary>
    /// Returns the DriverMeta for a rule name, or a Low-impact fallback if the rule is not catalogued.
    /// </summary>
    public static DriverMeta Get(string ruleName) =>
        Catalog.TryGetValue(ruleName, out var meta)
            ? meta
            : new DriverMeta("Low", $"{ruleName} may require attention during migration.");
}
