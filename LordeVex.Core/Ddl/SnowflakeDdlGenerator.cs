using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LordeVex.Core.Models;
using LordeVex.Core.Mapping;

namespace LordeVex.Core.Ddl;

/// <summary>
/// Builds one CREATE OR REPLACE TABLE script per table, with no USE statement in front.
/// </summary>
public class SnowflakeDdlGenerator
{
    /// <summary>
    /// Generates a Snowflake CREATE TABLE DDL statement.
    /// </summary>
    /// <param name="table">The table information including its schema name.</param>
    /// <returns>A CREATE TABLE statement in Snowflake syntax (without USE statement).</returns>
    public string GenerateTableDdl(TableInfo table)
    {
        var ddl = new StringBuilder();
        // CREATE OR REPLACE drops and rebuilds any table of the same name when the script is run.
        ddl.AppendLine($"CREATE OR REPLACE TABLE {EscapeIdentifier(table.Schema)}.{EscapeIdentifier(table.Table)}");
        ddl.AppendLine("(");

        var columnDefinitions = new List<string>();
        // Columns without a ColumnId sort as 0, so they come before the numbered columns.
        var orderedColumns = table.Columns.OrderBy(c => c.ColumnId ?? 0).ToList();

        foreach (var column in orderedColumns)
        {
            // Computed columns are left out, so the generated table has fewer columns than the
            // source.
            if (column.IsComputed)
            {
                // Computed columns are skipped per requirements
                continue;
            }

            var columnDef = GenerateColumnDefinition(column);
            columnDefinitions.Add("    " + columnDef);
        }

        // Joined with "\n" whatever the platform, while AppendLine uses the platform newline.
        ddl.AppendLine(string.Join(",\n", columnDefinitions));
        ddl.AppendLine(");");
        return ddl.ToString();
    }

    /// <summary>
    /// Generates a column definition for Snowflake DDL.
    /// </summary>
    /// <param name="column">The column information.</param>
    /// <returns>A column definition string in Snowflake syntax.</returns>
    private string GenerateColumnDefinition(ColumnInfo column)
    {
        var parts = new List<string>();

        // Column name (quoted)
        parts.Add(EscapeIdentifier(column.ColumnName));

        // Data type
        var snowflakeType = SnowflakeTypeMapper.MapDataType(
            column.DataType,
            column.MaxLength,
            column.Precision,
            column.Scale);
        parts.Add(snowflakeType);

        // Nullability - only add NOT NULL if column is not nullable
        // DEFAULT values and IDENTITY are not emitted
        if (!column.IsNullable)
        {
            parts.Add("NOT NULL");
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Escapes an identifier (table, column, schema name) for Snowflake.
    /// Uses double quotes to preserve case and support special characters.
    /// </summary>
    /// <param name="identifier">The identifier to escape.</param>
    /// <returns>The escaped identifier with double quotes.</returns>
    private static string EscapeIdentifier(string identifier)
    {
        // Null or blank names become an empty quoted identifier instead of throwing.
        if (string.IsNullOrWhiteSpace(identifier))
        {
            return "\"\"";
        }

        // If identifier is already quoted, return as-is
        if (identifier.StartsWith("\"") && identifier.EndsWith("\""))
        {
            return identifier;
        }

        // Escape any existing double quotes by doubling them
        var escaped = identifier.Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }
}
