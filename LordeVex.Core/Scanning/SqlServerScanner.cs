/*
 * Reads the connected database's catalog into one DatabaseInfo and scores every view, procedure
 * and function. Scan runs on a single caller-opened connection, in a fixed order: database facts,
 * then tables with their columns, index names and constraint names, then modules, then a tally of
 * complexity levels. Tables are keyed by object_id in a map that exists only inside ReadTables, so
 * column, index and constraint rows attach to their table by id. Each module's score uses the
 * linked-server flag and CLR counts read earlier, so the facts must be read before the modules.
 * Every reader is disposed before the next query starts, so at most one reader is open on the
 * connection at a time.
 */
using Microsoft.Data.SqlClient;
using LordeVex.Core.Models;
using LordeVex.Core.Rules;

namespace LordeVex.Core.Scanning;

/// <summary>
/// Reads the catalog of the connected database (objects with is_ms_shipped = 0) into a
/// <see cref="DatabaseInfo"/>, scoring every view, procedure and function.
/// </summary>
public class SqlServerScanner
{
    /// <summary>
    /// Database-level facts, read first because every module's score depends on them.
    /// </summary>
    private const string DatabaseFactsQuery = """
        SELECT
            CAST(CASE WHEN EXISTS (SELECT 1 FROM sys.servers WHERE is_linked = 1) THEN 1 ELSE 0 END AS bit) AS HasLinkedServers,
            CAST((SELECT COUNT(*) FROM sys.triggers WHERE is_ms_shipped = 0) AS int) AS TriggerCount,
            CAST((SELECT COUNT(*) FROM sys.types WHERE is_user_defined = 1) AS int) AS UserDefinedTypeCount,
            CAST((SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0 AND type = 'PC') AS int) AS ClrProcedures,
            CAST((SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0 AND type = 'FS') AS int) AS ClrScalarFunctions,
            CAST((SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0 AND type = 'FT') AS int) AS ClrTableFunctions,
            CAST((SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0 AND type = 'TA') AS int) AS ClrTriggers,
            CAST((SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0 AND type = 'AF') AS int) AS ClrAggregates;
        """;

    /// <summary>
    /// Row counts are the rows of the heap or clustered index partitions.
    /// </summary>
    private const string TablesQuery = """
        SELECT
            CAST(t.object_id AS int) AS ObjectId,
            CAST(s.name AS nvarchar(128)) AS SchemaName,
            CAST(t.name AS nvarchar(128)) AS TableName,
            CAST(ISNULL((SELECT SUM(p.rows) FROM sys.partitions p
                         WHERE p.object_id = t.object_id AND p.index_id IN (0, 1)), 0) AS bigint) AS TableRowCount
        FROM sys.tables t
        JOIN sys.schemas s ON s.schema_id = t.schema_id
        WHERE t.is_ms_shipped = 0
        ORDER BY s.name, t.name;
        """;

    /// <summary>
    /// Alias types are read as their base type. sys.columns.max_length is in bytes, so the n-types
    /// are halved; the fractional-second digits of datetime2, time and datetimeoffset go into
    /// Precision.
    /// </summary>
    private const string ColumnsQuery = """
        SELECT
            CAST(c.object_id AS int) AS ObjectId,
            CAST(c.name AS nvarchar(128)) AS ColumnName,
            CAST(bt.BaseType AS nvarchar(128)) AS DataType,
            CAST(c.column_id AS int) AS ColumnId,
            CAST(CASE WHEN bt.BaseType NOT IN ('char', 'varchar', 'nchar', 'nvarchar', 'binary', 'varbinary') THEN NULL
                      WHEN c.max_length = -1 THEN -1
                      WHEN bt.BaseType IN ('nchar', 'nvarchar') THEN c.max_length / 2
                      ELSE c.max_length END AS int) AS MaxLength,
            CAST(CASE WHEN bt.BaseType IN ('decimal', 'numeric') THEN c.precision
                      WHEN bt.BaseType IN ('datetime2', 'time', 'datetimeoffset') THEN c.scale END AS int) AS ColumnPrecision,
            CAST(CASE WHEN bt.BaseType IN ('decimal', 'numeric') THEN c.scale END AS int) AS ColumnScale,
            CAST(c.is_nullable AS bit) AS IsNullable,
            CAST(c.is_computed AS bit) AS IsComputed
        FROM sys.columns c
        JOIN sys.tables t ON t.object_id = c.object_id
        JOIN sys.types ty ON ty.user_type_id = c.user_type_id
        CROSS APPLY (SELECT CASE WHEN ty.is_assembly_type = 1 THEN ty.name
                                 ELSE TYPE_NAME(c.system_type_id) END AS BaseType) bt
        WHERE t.is_ms_shipped = 0
        ORDER BY c.object_id, c.column_id;
        """;

    /// <summary>
    /// A heap has an index row with a NULL name (index_id 0), which the filter leaves out. Each
    /// table's names arrive in index_id order.
    /// </summary>
    private const string IndexesQuery = """
        SELECT CAST(i.object_id AS int) AS ObjectId, CAST(i.name AS nvarchar(128)) AS IndexName
        FROM sys.indexes i
        JOIN sys.tables t ON t.object_id = i.object_id
        WHERE t.is_ms_shipped = 0 AND i.name IS NOT NULL
        ORDER BY i.object_id, i.index_id;
        """;

    /// <summary>
    /// Primary key, unique, foreign key, check and default constraints.
    /// </summary>
    private const string ConstraintsQuery = """
        SELECT CAST(o.parent_object_id AS int) AS ObjectId, CAST(o.name AS nvarchar(128)) AS ConstraintName
        FROM sys.objects o
        JOIN sys.tables t ON t.object_id = o.parent_object_id
        WHERE t.is_ms_shipped = 0 AND o.type IN ('PK', 'UQ', 'F', 'C', 'D')
        ORDER BY o.parent_object_id, o.name;
        """;

    /// <summary>
    /// CLR modules have no sys.sql_modules text, so their definition is the EXTERNAL NAME clause
    /// built from sys.assembly_modules. Encrypted modules come back with a NULL definition.
    /// </summary>
    private const string ModulesQuery = """
        SELECT
            CAST(s.name AS nvarchar(128)) AS SchemaName,
            CAST(o.name AS nvarchar(128)) AS ObjectName,
            CAST(RTRIM(o.type) AS nvarchar(2)) AS ObjectType,
            CAST(ISNULL(OBJECTPROPERTY(o.object_id, 'IsEncrypted'), 0) AS bit) AS IsEncrypted,
            CAST(COALESCE(m.definition, 'EXTERNAL NAME [' + a.name + '].[' + am.assembly_class + '].['
                          + am.assembly_method + ']') AS nvarchar(max)) AS Definition
        FROM sys.objects o
        JOIN sys.schemas s ON s.schema_id = o.schema_id
        LEFT JOIN sys.sql_modules m ON m.object_id = o.object_id
        LEFT JOIN sys.assembly_modules am ON am.object_id = o.object_id
        LEFT JOIN sys.assemblies a ON a.assembly_id = am.assembly_id
        WHERE o.is_ms_shipped = 0 AND o.type IN ('V', 'P', 'PC', 'FN', 'IF', 'TF', 'FS', 'FT')
        ORDER BY s.name, o.name;
        """;

    /// <summary>
    /// Owned by the caller: the scanner never opens, closes or disposes it.
    /// </summary>
    private readonly SqlConnection _connection;
    /// <summary>
    /// One calculator is reused for every module in the scan.
    /// </summary>
    private readonly ComplexityCalculator _calculator = new();

    /// <summary>
    /// The connection must be open; the scanner runs its queries on it and does not close it.
    /// </summary>
    public SqlServerScanner(SqlConnection connection)
    {
        // A null connection fails here rather than at the first query.
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
    }

    /// <summary>
    /// Each call builds a fresh DatabaseInfo and runs every query again; nothing is cached between
    /// calls.
    /// </summary>
    public DatabaseInfo Scan()
    {
        var db = new DatabaseInfo();
        ReadDatabaseFacts(db);
        ReadTables(db);
        ReadModules(db);
        // Runs last so the tally sees every module that ReadModules added.
        db.ComplexityStatistics = BuildStatistics(db);
        return db;
    }

    private void ReadDatabaseFacts(DatabaseInfo db)
    {
        using var reader = Execute(DatabaseFactsQuery);
        // With no row, db keeps its default facts and the scan goes on. Ordinals 0 to 7 follow the
        // query's column order.
        if (!reader.Read()) return;

        db.HasLinkedServers = reader.GetBoolean(0);
        db.TriggerCount = reader.GetInt32(1);
        db.UserDefinedTypeCount = reader.GetInt32(2);
        db.ClrObjects = new ClrObjectCounts
        {
            Procedures = reader.GetInt32(3),
            ScalarFunctions = reader.GetInt32(4),
            TableFunctions = reader.GetInt32(5),
            Triggers = reader.GetInt32(6),
            Aggregates = reader.GetInt32(7)
        };
    }

    private void ReadTables(DatabaseInfo db)
    {
        // Maps object_id to its table for the column, index and constraint passes that follow.
        var byId = new Dictionary<int, TableInfo>();
        using (var reader = Execute(TablesQuery))
        {
            while (reader.Read())
            {
                var table = new TableInfo
                {
                    Schema = reader.GetString(1),
                    Table = reader.GetString(2),
                    RowCount = reader.GetInt64(3)
                };
                byId[reader.GetInt32(0)] = table;
                // db.Tables keeps the query's order: by schema name, then table name.
                db.Tables.Add(table);
            }
        }

        // Rows come ordered by object_id, then column_id, so each table's Columns list ends up in
        // column_id order.
        using (var reader = Execute(ColumnsQuery))
        {
            while (reader.Read())
            {
                // A column whose object_id was not among the tables read above is skipped rather
                // than raising an error.
                if (!byId.TryGetValue(reader.GetInt32(0), out var table)) continue;
                // MaxLength is null for types other than char, varchar, nchar, nvarchar, binary
                // and varbinary. For example, nvarchar(50) has max_length 100 bytes, which the
                // query halves to 50; nvarchar(max) stays -1. For decimal(18,2), Precision is 18
                // and Scale is 2; for datetime2(7), Precision is 7 and Scale is null.
                table.Columns.Add(new ColumnInfo
                {
                    ColumnName = reader.GetString(1),
                    DataType = reader.GetString(2),
                    ColumnId = reader.GetInt32(3),
                    MaxLength = NullableInt(reader, 4),
                    Precision = NullableInt(reader, 5),
                    Scale = NullableInt(reader, 6),
                    IsNullable = reader.GetBoolean(7),
                    IsComputed = reader.GetBoolean(8)
                });
            }
        }

        // Both calls share the byId map; the lambda picks which list of the table receives the
        // names.
        ReadNames(IndexesQuery, byId, t => t.Indexes);
        ReadNames(ConstraintsQuery, byId, t => t.Constraints);
    }

    /// <summary>
    /// Reads any query whose columns are (ObjectId, name). Rows whose id has no table in byId are
    /// dropped.
    /// </summary>
    private void ReadNames(string query, Dictionary<int, TableInfo> byId, Func<TableInfo, List<string>> list)
    {
        using var reader = Execute(query);
        while (reader.Read())
        {
            if (byId.TryGetValue(reader.GetInt32(0), out var table))
            {
                list(table).Add(reader.GetString(1));
            }
        }
    }

    /// <summary>
    /// Rows arrive ordered by schema, then name, so each of the three lists keeps that order.
    /// </summary>
    private void ReadModules(DatabaseInfo db)
    {
        using var reader = Execute(ModulesQuery);
        while (reader.Read())
        {
            var schema = reader.GetString(0);
            var name = reader.GetString(1);
            // The query RTRIMs the char(2) type code, so 'V ' becomes 'V' and matches the case
            // labels below.
            var type = reader.GetString(2);
            var isEncrypted = reader.GetBoolean(3);
            // An encrypted module's text can't be read, so it is scored on an empty definition.
            var definition = isEncrypted || reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            // Scoring uses HasLinkedServers and ClrObjects, so it relies on ReadDatabaseFacts
            // having run. A NULL definition, which occurs when neither a SQL text nor an assembly
            // row exists, is also scored as an empty string.
            var complexity = _calculator.CalculateComplexity(
                definition, isEncrypted, db.HasLinkedServers, db.ClrObjects);

            switch (type)
            {
                case "V":
                    db.Views.Add(new ViewInfo { SchemaName = schema, ViewName = name, IsEncrypted = isEncrypted, Complexity = complexity });
                    break;
                case "P" or "PC":
                    db.Procedures.Add(new ProcedureInfo { SchemaName = schema, ProcedureName = name, IsEncrypted = isEncrypted, Complexity = complexity });
                    break;
                // Every type the query admits other than V, P and PC lands here: FN, IF, TF, FS
                // and FT.
                default:
                    db.Functions.Add(new FunctionInfo { SchemaName = schema, FunctionName = name, IsEncrypted = isEncrypted, Complexity = complexity });
                    break;
            }
        }
    }

    private static ComplexityStatistics BuildStatistics(DatabaseInfo db)
    {
        // Collects levels from views, procedures and functions together. Objects with no
        // Complexity are left out of every count and of the total.
        var levels = db.Views.Select(v => v.Complexity)
            .Concat(db.Procedures.Select(p => p.Complexity))
            .Concat(db.Functions.Select(f => f.Complexity))
            .Where(c => c != null)
            .Select(c => c!.Level)
            .ToList();

        var total = levels.Count;
        int Count(ComplexityLevel level) => levels.Count(l => l == level);
        // For example, with 8 scored objects of which 2 are High, High gets 2 / 8 * 100 = 25.0.
        // When total is 0, every percentage is 0 instead of NaN.
        double Percent(int count) => total == 0 ? 0 : (double)count / total * 100.0;

        var low = Count(ComplexityLevel.Low);
        var medium = Count(ComplexityLevel.Medium);
        var high = Count(ComplexityLevel.High);
        return new ComplexityStatistics
        {
            TotalObjects = total,
            LowComplexityCount = low,
            MediumComplexityCount = medium,
            HighComplexityCount = high,
            LowComplexityPercentage = Percent(low),
            MediumComplexityPercentage = Percent(medium),
            HighComplexityPercentage = Percent(high)
        };
    }

    /// <summary>
    /// The caller owns the returned reader and must dispose it before calling Execute again.
    /// </summary>
    private SqlDataReader Execute(string query)
    {
        using var cmd = new SqlCommand(query, _connection);
        return cmd.ExecuteReader();
    }

    /// <summary>
    /// Maps DBNull to null and otherwise reads an int. The queries CAST these columns to int, so
    /// GetInt32 matches the column type.
    /// </summary>
    private static int? NullableInt(SqlDataReader reader, int ordinal)
        => reader.IsDBNull(ordinal) ? null : reader.GetInt32(ordinal);
}
