using Microsoft.Data.SqlClient;
using LordeVex.Core.Models;

namespace LordeVex.Infrastructure.Sql;

/// <summary>
/// Builds a <see cref="ScanContext"/> from a live <see cref="SqlConnection"/> by
/// querying SQL Server metadata properties.
/// </summary>
public static class ScanContextBuilder
{
    // Query that reads server-level and database-level properties in one round-trip
    private const string ServerMetadataQuery = """

        SELECT
            CAST(SERVERPROPERTY('ServerName')     AS nvarchar(256)) AS ServerName,
            CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS ProductVersion,
            CAST(SERVERPROPERTY('Edition')        AS nvarchar(128)) AS Edition,
            CAST(DATABASEPROPERTYEX(DB_NAME(), 'Collation') AS nvarchar(128)) AS Collation;
        """;

    /// <summary>
    /// Reads server metadata from the connected SQL Server and returns a
    /// populated <see cref="ScanContext"/>.
    /// </summary>
    /// <param name="connection">An open <see cref="SqlConnection"/>.</param>
    /// <param name="generatedBy">
    /// Tool identifier written to <see cref="ScanContext.GeneratedBy"/>
    /// (e.g. "lordevex-cli", "lordevex-v2").
    /// </param>
    public static ScanContext Build(SqlConnection connection, string generatedBy = "lordevex-cli")
    {
        // The connection must already be open; the command below runs on it directly and does not
        // open it.
        ArgumentNullException.ThrowIfNull(connection);

        string serverName = string.Empty;
        string productVersion = string.Empty;
        string edition = string.Empty;
        string collation = string.Empty;

        using var cmd = new SqlCommand(ServerMetadataQuery, connection);
        using var reader = cmd.ExecuteReader();

        // An empty result leaves every field as an empty string rather than failing the build.
        if (reader.Read())
        {
            // Each SERVERPROPERTY or DATABASEPROPERTYEX value can come back NULL, so NULL maps to
            // an empty string to keep the context non-null.
            serverName     = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
            productVersion = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            edition        = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            collation      = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
        }

        // DatabaseName comes from the connection rather than the query, so it reflects the catalog
        // the connection is currently using.
        return new ScanContext
        {
            ServerName       = serverName,
            DatabaseName     = connection.Database,
            SqlServerVersion = productVersion,
            Edition          = edition,
            CollationName    = collation,
            ScannedAtUtc     = DateTime.UtcNow,
            GeneratedBy      = generatedBy
        };
    }
}
