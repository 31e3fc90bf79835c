using System;
using System.Linq;

namespace LordeVex.Core.Mapping;

/// <summary>
/// Maps SQL Server data types to Snowflake data types according to the migration specification.
/// </summary>
public static class SnowflakeTypeMapper
{
    /// <summary>
    /// Maps a SQL Server data type to the equivalent Snowflake data type.
    /// </summary>
    /// <param name="sqlServerType">The SQL Server data type name (e.g., "int", "varchar").</param>
    /// <param name="maxLength">Maximum length for character/binary types (-1 for MAX).</param>
    /// <param name="precision">Precision for numeric/decimal types.</param>
    /// <param name="scale">Scale for numeric/decimal types.</param>
    /// <returns>The corresponding Snowflake data type.</returns>
    public static string MapDataType(
        string sqlServerType,
        int? maxLength,
        int? precision,
        int? scale)
    {
        // Case and surrounding spaces are normalised first, so "int " and "INT" hit the same arm;
        // a null input throws here.
        var typeUpper = sqlServerType.ToUpperInvariant().Trim();

        // Any name not listed falls through to the widest VARCHAR, so a new SQL Server type maps
        // silently to text.
        return typeUpper switch
        {
            // Integer types
            "BIGINT" => "BIGINT",
            "INT" or "INTEGER" => "INTEGER",
            "SMALLINT" => "SMALLINT",
            "TINYINT" => "TINYINT",

            // Boolean
            "BIT" => "BOOLEAN",

            // Decimal/Numeric types
            // DECIMAL[(p,s)] | NUMERIC[(p,s)]
            // If both precision and scale are NULL, assume precision=38, scale=0
            "DECIMAL" or "NUMERIC" => FormatDecimal(precision, scale),

            // Money types
            // MONEY (19,4) → NUMBER(19,4)
            // SMALLMONEY (10,4) → NUMBER(10,4)
            "MONEY" => "NUMBER(19,4)",
            "SMALLMONEY" => "NUMBER(10,4)",

            // Floating point
            "FLOAT" => "FLOAT", // Snowflake FLOAT is 64-bit
            "REAL" => "DOUBLE", // REAL (32-bit float) → DOUBLE
            "DOUBLE PRECISION" => "DOUBLE",

            // Date/Time types
            "DATE" => "DATE",
            "TIME" => "TIME",
            "DATETIME" => "TIMESTAMP_NTZ",
            "DATETIME2" => FormatDateTime2(precision),
            "SMALLDATETIME" => "TIMESTAMP_NTZ",
            "DATETIMEOFFSET" => "TIMESTAMP_TZ", // Preserves timezone offset like SQL Server
            "TIMESTAMP" => "BINARY(8)", // SQL Server timestamp is rowversion: an 8-byte binary counter, not a date

            // Character types
            // CHAR(n) → CHAR(n) if n<=16,777,216
            "CHAR" => FormatChar(maxLength),
            // VARCHAR(n) → VARCHAR(n) if n<=16,777,216
            // If n=-1 → VARCHAR(16,777,216)
            "VARCHAR" => FormatVarchar(maxLength),
            "TEXT" => "VARCHAR(16777216)", // TEXT is deprecated, map to max VARCHAR
            // Unicode character types (same as regular character types in Snowflake - UTF-8 native)
            "NCHAR" => FormatChar(maxLength),
            "NVARCHAR" => FormatVarchar(maxLength),
            "NTEXT" => "VARCHAR(16777216)", // NTEXT is deprecated, map to max VARCHAR

            // Binary types
            // BINARY(n) → BINARY(n) if n <= 8,388,608
            "BINARY" => FormatBinary(maxLength),
            // VARBINARY(n) → BINARY(n) if n <= 8,388,608
            // If n=-1 → BINARY(8,388,608)
            "VARBINARY" => FormatVarbinary(maxLength),
            "IMAGE" => "BINARY(8388608)", // IMAGE is deprecated, map to max BINARY

            // Unique identifier
            "UNIQUEIDENTIFIER" => "VARCHAR(36)",

            // XML and other special types
            "XML" => "VARIANT", // Semi-structured data
            "SQL_VARIANT" => "VARIANT",

            // Hierarchical and spatial types
            "HIERARCHYID" => "VARCHAR(892)", // Max depth of 892 bytes for hierarchyid
            "GEOMETRY" => "VARIANT", // Geometry type - map to VARIANT for flexible spatial data storage
            "GEOGRAPHY" => "VARIANT", // Geography type - map to VARIANT for flexible spatial data storage

            // Unknown type - default to VARCHAR(MAX)
            _ => "VARCHAR(16777216)"
        };
    }

    private static string FormatDecimal(int? precision, int? scale)
    {
        // If precision is null, use default values: precision=38, scale=0
        if (precision == null && scale == null)
        {
            // Scale with no precision also ends in NUMBER(38,0); the lone scale is dropped.
            return "NUMBER(38,0)";
        }
        else if (precision != null && scale != null)
        {
            return $"NUMBER({precision.Value},{scale.Value})";
        }
        else if (precision != null)
        {
            // A precision without a scale gets scale 0, for example precision 10 gives
            // NUMBER(10,0).
            return $"NUMBER({precision.Value},0)";
        }
        else
        {
            return "NUMBER(38,0)";
        }
    }

    private static string FormatDateTime2(int? precision)
    {
        // Precision 0 or null yields plain TIMESTAMP_NTZ, so DATETIME2(0) loses its explicit
        // precision.
        if (precision != null && precision.Value > 0)
        {
            return $"TIMESTAMP_NTZ({precision.Value})";
        }
        return "TIMESTAMP_NTZ";
    }

    private static string FormatChar(int? maxLength)
    {
        // Null, zero and negative lengths, including -1, all return CHAR(1) here.
        if (maxLength == null || maxLength.Value <= 0)
        {
            return "CHAR(1)";
        }

        // Reached only with a positive length, which is capped at 16777216, for example 20000000
        // becomes CHAR(16777216).
        int length = maxLength.Value == -1 ? 16777216 : Math.Min(maxLength.Value, 16777216);
        return $"CHAR({length})";
    }

    private static string FormatVarchar(int? maxLength)
    {
        if (maxLength == null)
        {
            return "VARCHAR(16777216)";
        }

        // -1 marks MAX and is widened to the largest VARCHAR, as is any length over the cap.
        if (maxLength.Value == -1 || maxLength.Value > 16777216)
        {
            return "VARCHAR(16777216)";
        }

        // Zero or other negative lengths pass through unchanged, for example 0 gives VARCHAR(0).
        return $"VARCHAR({maxLength.Value})";
    }

    private static string FormatBinary(int? maxLength)
    {
        // Null, zero and negative lengths, including -1, all return BINARY(1).
        if (maxLength == null || maxLength.Value <= 0)
        {
            return "BINARY(1)";
        }

        // Reached only with a positive length, which is capped at 8388608.
        int length = maxLength.Value == -1 ? 8388608 : Math.Min(maxLength.Value, 8388608);
        return $"BINARY({length})";
    }

    private static string FormatVarbinary(int? maxLength)
    {
        if (maxLength == null)
        {
            return "BINARY(8388608)";
        }

        // -1 and lengths over 8388608 both become the largest BINARY.
        if (maxLength.Value == -1 || maxLength.Value > 8388608)
        {
            return "BINARY(8388608)";
        }

        return $"BINARY({maxLength.Value})";
    }
}
