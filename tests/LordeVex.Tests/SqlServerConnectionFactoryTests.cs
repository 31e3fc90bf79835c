/*
 * Checks that the connection factory reads the connection block of a YAML config and builds a
 * SqlClient connection string. An ENV: password prefix is resolved from the named environment
 * variable, and Encrypt comes out Mandatory. A second case checks the exception and message for a
 * missing file, SQL auth without a username, an unset variable and an unknown auth type.
 */
using Microsoft.Data.SqlClient;
using LordeVex.Infrastructure.Sql;

namespace LordeVex.Tests;

[Collection("Environment")]
public class SqlServerConnectionFactoryTests
{
    /// <summary>
    /// Writes the given lines under a connection: key; callers indent them by two spaces so they
    /// nest under it.
    /// </summary>
    private static string WriteConfig(string connection)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".yaml");
        File.WriteAllText(path, "connection:\n" + connection);
        return path;
    }

    [Fact]
    public void Builds_an_encrypted_sql_auth_connection_string_with_the_password_from_the_environment()
    {
        var config = WriteConfig("""
              server: db.local,1433
              database: Sales
              auth: sql
              username: scanner
              password: ENV:LORDEVEX_TEST_SECRET
              trustServerCertificate: true
            """);
        Environment.SetEnvironmentVariable("LORDEVEX_TEST_SECRET", "s3cret");
        try
        {
            // Parsing the result with SqlConnectionStringBuilder compares values, not the raw
            // layout of the string.
            var builder = new SqlConnectionStringBuilder(new SqlServerConnectionFactory().BuildConnectionStringFromConfig(config));

            Assert.Equal("db.local,1433", builder.DataSource);
            Assert.Equal("Sales", builder.InitialCatalog);
            Assert.Equal("scanner", builder.UserID);
            Assert.Equal("s3cret", builder.Password);
            Assert.True(builder.TrustServerCertificate);
            // Encrypt is Mandatory even though the config never asks for it.
            Assert.Equal(SqlConnectionEncryptOption.Mandatory, builder.Encrypt);
        }
        finally
        {
            Environment.SetEnvironmentVariable("LORDEVEX_TEST_SECRET", null);
        }
    }

    [Fact]
    public void Refuses_a_missing_file_a_missing_username_an_unset_variable_and_an_unknown_auth()
    {
        var factory = new SqlServerConnectionFactory();

        Assert.Throws<FileNotFoundException>(() => factory.BuildConnectionStringFromConfig("no-such-config.yaml"));
        var noUser = Assert.Throws<InvalidOperationException>(() => factory.BuildConnectionStringFromConfig(
            WriteConfig("  server: s\n  auth: sql\n  password: x\n")));
        Assert.Equal("Username is required for SQL auth", noUser.Message);
        var unset = Assert.Throws<InvalidOperationException>(() => factory.BuildConnectionStringFromConfig(
            WriteConfig("  server: s\n  username: u\n  password: ENV:LORDEVEX_TEST_UNSET\n")));
        Assert.Equal("Environment variable 'LORDEVEX_TEST_UNSET' is not set", unset.Message);
        var auth = Assert.Throws<InvalidOperationException>(() => factory.BuildConnectionStringFromConfig(
            WriteConfig("  server: s\n  auth: kerberos\n")));
        Assert.Equal("Unsupported auth type: kerberos", auth.Message);
    }
}
