/*
 * Turns a YAML config file into an open SQL Server connection. The file's connection section is
 * deserialized, checked and mapped onto a SqlConnectionStringBuilder, and CreateFromConfig then
 * opens a connection from the resulting string. BuildConnectionStringFromConfig can also be called
 * alone to get the string without connecting. A password can be given literally or as a reference
 * to an environment variable.
 */
using Microsoft.Data.SqlClient;
using System.Data.Common;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace LordeVex.Infrastructure.Sql;

public class SqlServerConnectionFactory
{
    public SqlConnection CreateFromConfig(string configPath)
    {
        var connectionString = BuildConnectionStringFromConfig(configPath);

        var connection = new SqlConnection(connectionString);
        try
        {
            connection.Open();
        }
        catch
        {
            // If Open throws, the connection is disposed before the exception is rethrown, so the
            // caller only ever receives an open connection that it must dispose itself.
            connection.Dispose();
            throw;
        }

        return connection;
    }

    public string BuildConnectionStringFromConfig(string configPath)
    {
        if (!File.Exists(configPath))
        {
            throw new FileNotFoundException($"Config file not found: {configPath}");
        }

        var yaml = File.ReadAllText(configPath);

        // Keys are matched as camelCase, for example trustServerCertificate, and keys with no
        // matching property are ignored.
        var deserializer = new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();

        var config = deserializer.Deserialize<LordeVexConfig>(yaml);

        // An empty YAML document deserializes to null, and a connection key with no value to a null
        // section; both are a config error.
        return BuildConnectionString(config?.Connection
            ?? throw new InvalidOperationException($"Config file has no connection section: {configPath}"));
    }

    private static string BuildConnectionString(ConnectionConfig cfg)
    {
        // Encryption is always mandatory; TrustServerCertificate only decides whether the server
        // certificate is validated.
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = cfg.Server,
            InitialCatalog = cfg.Database,
            TrustServerCertificate = cfg.TrustServerCertificate,
            Encrypt = SqlConnectionEncryptOption.Mandatory,
            ConnectTimeout = 15,
            ApplicationName = "LordeVex"
        };

        // Auth is compared ignoring case, so "Windows" and "SQL" both match; any other value
        // throws.
        if (string.Equals(cfg.Auth, "windows", StringComparison.OrdinalIgnoreCase))
        {
            // With integrated security, any username or password in the config is not used.
            builder.IntegratedSecurity = true;
        }
        else if (string.Equals(cfg.Auth, "sql", StringComparison.OrdinalIgnoreCase))
        {
            builder.UserID = cfg.Username
                ?? throw new InvalidOperationException("Username is required for SQL auth");

            builder.Password = ResolveSecret(cfg.Password);
        }
        else
        {
            throw new InvalidOperationException($"Unsupported auth type: {cfg.Auth}");
        }

        return builder.ConnectionString;
    }

    private static string ResolveSecret(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException("Password value is missing");
        }

        // Support environment variable resolution: ENV:VARIABLE_NAME
        if (value.StartsWith("ENV:", StringComparison.OrdinalIgnoreCase))
        {
            var variable = value.Substring("ENV:".Length);
            var resolved = Environment.GetEnvironmentVariable(variable);

            if (string.IsNullOrWhiteSpace(resolved))
            {
                throw new InvalidOperationException(
                    $"Environment variable '{variable}' is not set");
            }

            return resolved;
        }

        return value;
    }

    private sealed class LordeVexConfig
    {
        /// <summary>
        /// Stays an empty section when the key is absent from the YAML; only an explicit empty
        /// value makes it null.
        /// </summary>
        public ConnectionConfig Connection { get; set; } = new();
    }

    private sealed class ConnectionConfig
    {
        public string Server { get; set; } = "";
        public string Database { get; set; } = "";
        public string Auth { get; set; } = "sql";
        public string? Username { get; set; }
        public string? Password { get; set; }
        public bool TrustServerCertificate { get; set; }
    }
}
