/*
 * Runs the command-line entry point end to end against an in-process StandInServer loaded from the
 * sample database. It checks the exit code, the assessment file, and one Snowflake DDL script per
 * table with its mapped column types. A second case checks exit code 1 for a missing config and 2
 * for no arguments.
 */
using LordeVex.Stubs.SqlServerStandIn;

namespace LordeVex.Tests;

[Collection("Environment")]
public class CliTests
{
    [Fact]
    public async Task Scans_the_stand_in_and_writes_the_assessment_and_a_ddl_script_per_table()
    {
        // Port 0 lets the server take a free port, which is read back through server.Port.
        using var server = StandInServer.Start(StandInScanTests.SampleDatabase, 0);
        // The out folder does not exist under the fresh temp folder, so the CLI has to create it.
        var outputDir = Path.Combine(Directory.CreateTempSubdirectory("lordevex-out-").FullName, "out");

        var exit = await LordeVex.Cli.Program.Main([StandInScanTests.WriteConfig(server.Port), outputDir]);

        Assert.Equal(0, exit);
        Assert.True(File.Exists(Path.Combine(outputDir, "assessment.json")));
        // Scripts are named schema_table.sql and sorted here, because GetFiles returns them in no
        // guaranteed order.
        Assert.Equal(["dbo_AuditLog.sql", "dbo_Customer.sql", "sales_Order.sql", "sales_OrderLine.sql"],
            Directory.GetFiles(Path.Combine(outputDir, "ddl")).Select(Path.GetFileName).Order());
        var order = await File.ReadAllTextAsync(Path.Combine(outputDir, "ddl", "sales_Order.sql"));
        Assert.Contains("\"OrderDate\" TIMESTAMP_NTZ(7) NOT NULL", order);
        Assert.Contains("\"Amount\" NUMBER(18,2) NOT NULL", order);
        // Total is a computed column, and the DDL leaves it out.
        Assert.DoesNotContain("\"Total\"", order);
        var customer = await File.ReadAllTextAsync(Path.Combine(outputDir, "ddl", "dbo_Customer.sql"));
        Assert.Contains("\"Notes\" VARCHAR(16777216)", customer);
        Assert.Contains("\"RowGuid\" VARCHAR(36) NOT NULL", customer);
    }

    [Fact]
    public async Task A_missing_config_fails_and_missing_arguments_show_the_usage()
    {
        Assert.Equal(1, await LordeVex.Cli.Program.Main(["no-such-config.yaml", Path.GetTempPath()]));
        Assert.Equal(2, await LordeVex.Cli.Program.Main([]));
    }
}
