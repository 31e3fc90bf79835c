using Microsoft.Data.SqlClient;
using LordeVex.Core.Ddl;
using LordeVex.Core.Scanning;
using LordeVex.Infrastructure.FileSystem;
using LordeVex.Infrastructure.Services;
using LordeVex.Infrastructure.Sql;

namespace LordeVex.Cli;

/// <summary>
/// lordevex-cli: scans the database that a YAML config names, saves its assessment and writes one
/// Snowflake CREATE TABLE script per table.
/// </summary>
public static class Program
{
    private const string ToolName = "lordevex-cli";

    /// <summary>
    /// Takes <c>&lt;config.yaml&gt; &lt;output-dir&gt;</c>. Returns 0 on success, 1 when the scan
    /// fails and 2 for a wrong command line.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine($"usage: {ToolName} <config.yaml> <output-dir>");
            return 2;
        }

        var (configPath, outputDir) = (args[0], args[1]);
        try
        {
            var connectionString = new SqlServerConnectionFactory().BuildConnectionStringFromConfig(configPath);
            var result = new ScanOrchestrationService().Run(connectionString, outputDir, ToolName, Console.WriteLine);

            var ddlDir = Path.Combine(outputDir, "ddl");
            var generator = new SnowflakeDdlGenerator();
            var writer = new OutputWriter(ddlDir);
            foreach (var table in result.Database.Tables)
            {
                await writer.WriteTableDdlAsync(table.Schema, table.Table, generator.GenerateTableDdl(table));
            }

            Console.WriteLine($"✓ Snowflake DDL written: {result.Database.Tables.Count} table script(s) in {ddlDir}");
            return 0;
        }
        catch (InsufficientPermissionException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(e.HelpText);
            return 1;
        }
        catch (Exception e) when (e is FileNotFoundException or InvalidOperationException or SqlException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
