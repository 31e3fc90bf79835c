/*
 * Checks the Snowflake table DDL for one table of mixed SQL Server types, then writes it through
 * OutputWriter and reads it back. The expected text shows columns sorted by ColumnId, the computed
 * column dropped, nullable columns with no constraint, and quoted identifiers. It also expects a
 * file name that joins the schema and table with an underscore and replaces the slash with one.
 */
using LordeVex.Core.Ddl;
using LordeVex.Core.Models;
using LordeVex.Infrastructure.FileSystem;

namespace LordeVex.Tests;

public class SnowflakeDdlTests
{
    [Fact]
    public async Task Writes_a_snowflake_table_script_per_table()
    {
        var table = new TableInfo
        {
            Schema = "dbo",
            Table = "Order/Items",
            Columns =
            [
                new ColumnInfo { ColumnName = "Notes", DataType = "nvarchar", MaxLength = -1, IsNullable = true, ColumnId = 4 },
                new ColumnInfo { ColumnName = "Id", DataType = "int", IsNullable = false, ColumnId = 1 },
                new ColumnInfo { ColumnName = "Amount", DataType = "decimal", Precision = 18, Scale = 2, IsNullable = true, ColumnId = 2 },
                new ColumnInfo { ColumnName = "Total", DataType = "decimal", IsComputed = true, IsNullable = true, ColumnId = 5 },
                new ColumnInfo { ColumnName = "Created", DataType = "datetime2", Precision = 3, IsNullable = false, ColumnId = 3 },
                new ColumnInfo { ColumnName = "Key", DataType = "uniqueidentifier", IsNullable = true, ColumnId = 6 },
                new ColumnInfo { ColumnName = "Version", DataType = "timestamp", MaxLength = 8, IsNullable = false, ColumnId = 7 },
            ]
        };

        var ddl = new SnowflakeDdlGenerator().GenerateTableDdl(table);

        // Header and footer lines are joined with Environment.NewLine, while the column lines
        // inside are separated by a bare newline; the final empty element leaves a trailing line
        // break.
        var expected = string.Join(Environment.NewLine,
            "CREATE OR REPLACE TABLE \"dbo\".\"Order/Items\"",
            "(",
            "    \"Id\" INTEGER NOT NULL,\n    \"Amount\" NUMBER(18,2),\n    \"Created\" TIMESTAMP_NTZ(3) NOT NULL,\n    \"Notes\" VARCHAR(16777216),\n    \"Key\" VARCHAR(36),\n    \"Version\" BINARY(8) NOT NULL",
            ");",
            "");
        Assert.Equal(expected, ddl);

        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "ddl");
        await new OutputWriter(dir).WriteTableDdlAsync(table.Schema, table.Table, ddl);

        // The slash in the table name becomes an underscore in the file name, and the file content
        // equals the DDL unchanged.
        Assert.Equal(ddl, await File.ReadAllTextAsync(Path.Combine(dir, "dbo_Order_Items.sql")));
    }
}
