using System;
using Microsoft.Data.SqlClient;

namespace LordeVex.Core.Scanning;

/// <summary>
/// Validates that the connected SQL Server login has the permission required
/// to run a LordeVex assessment against the selected database.
/// </summary>
public static class DatabasePermissionValidator
{
    /// <summary>
    /// Checks VIEW DEFINITION permission on the current database.
    /// </summary>
    public const string ViewDefinitionCheckQuery =
        "SELECT HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'VIEW DEFINITION');";

    public static void ValidateViewDefinition(SqlConnection connection)
    {
        object? result;

        try
        {
            using var cmd = new SqlCommand(ViewDefinitionCheckQuery, connection);
            result = cmd.ExecuteScalar();
        }
        catch (SqlException)
        {
            // A SqlException from the check itself is reported the same way as a denied
            // permission, so the caller gets the grant guidance instead of a raw server error.
            throw BuildException(connection);
        }

        // A NULL scalar (the function could not resolve the permission or securable) counts as
        // denied, so an unresolvable check fails closed rather than letting the assessment run.
        if (!HasPermission(result))
        {
            throw BuildException(connection);
        }
    }

    /// <summary>
    /// Interpret the HAS_PERMS_BY_NAME scalar (1 = granted, 0 = denied, NULL = invalid).
    /// Accepts whatever shape the provider materializes the INT as.
    /// </summary>
    public static bool HasPermission(object? scalarResult) => scalarResult switch
    {
        null or DBNull => false,
        int i          => i == 1,
        bool b         => b,
        _              => Convert.ToInt32(scalarResult) == 1,
    };

    private static InsufficientPermissionException BuildException(SqlConnection connection)
    {
        string? login = TryResolveLoginName(connection);

        // With no resolved login the grant text names a placeholder, for example "GRANT VIEW
        // DEFINITION TO [username];".
        var helpText =
            "GRANT VIEW DEFINITION TO [" + (login ?? "username") + "];";

        var message =
            "Insufficient database permissions.\n\n" +
            "LordeVex requires VIEW DEFINITION permission on the selected database " +
            "to perform an assessment.\n\n" +
            "Ask your database administrator to grant VIEW DEFINITION permission " +
            "and try again.";

        return new InsufficientPermissionException(message, helpText);
    }

    private static string? TryResolveLoginName(SqlConnection connection)
    {
        try
        {
            using var cmd = new SqlCommand("SELECT SUSER_SNAME();", connection);
            // Any non-string result, including DBNull, yields null here, which the caller replaces
            // with a placeholder name.
            return cmd.ExecuteScalar() as string;
        }
        catch (SqlException)
        {
            // Failing to read the login name must not hide the permission error being built, so
            // the lookup degrades to null.
            return null;
        }
    }
}

/// <summary>
/// Thrown when the connecting login lacks the database permissions a LordeVex
/// assessment requires. Carries optional guidance text for the UI layer.
/// </summary>
public sealed class InsufficientPermissionException : Exception
{
    public string? HelpText { get; }

    public InsufficientPermissionException(string message, string? helpText = null) : base(message)
    {
        HelpText = helpText;
    }
}
