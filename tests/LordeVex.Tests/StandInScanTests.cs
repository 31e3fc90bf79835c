/*
 * Runs full scans against a StandInServer serving a JSON database file, through the connection
 * factory and ScanOrchestrationService. It checks what the scanner read and the assessment it
 * saved. WriteConfig and SampleDatabase are public so CliTests can reuse them. Each Scan starts
 * its own server on a free port and disposes of it when the scan returns. The second case edits
 * the sample so a permission result reads 0, and expects a refusal with a grant statement as help
 * text.
 */
using LordeVex.Core.Rules;
using LordeVex.Core.Scanning;
using LordeVex.Infrastructure.FileSystem;
using LordeVex.Infrastructure.Services;
using LordeVex.Infrastructure.Sql;
using LordeVex.Stubs.SqlServerStandIn;

namespace LordeVex.Tests;

/// <summary>
/// Scans run against the SQL Server stand-in, started in-process on a free port.
/// </summary>
[Collection("Environment")]
public class StandInScanTests
{
    /// <summary>
    /// Resolved from the test output folder through AppContext.BaseDirectory.
    /// </summary>
    public static readonly string SampleDatabase = Path.Combine(AppContext.BaseDirectory, "sample-database.json");

    /// <summary>
    /// A YAML config in a fresh folder, naming the stand-in's port, with a literal password.
    /// </summary>
    public static string WriteConfig(int port)
    {
        // A new temp folder on each call keeps the fixed file name from colliding.
        var dir = Directory.CreateTempSubdirectory("lordevex-").FullName;
        var path = Path.Combine(dir, "lordevex.yaml");
        // Raw-string indentation is trimmed to the closing quotes, which leaves connection: at
        // column zero and its keys nested by two spaces.
        File.WriteAllText(path, $"""
            connection:
              server: localhost,{port}
              database: SalesDb
              auth: sql
              username: lordevex_scanner
              password: any
              trustServerCertificate: true
            """);
        return path;
    }

    private static ScanResult Scan(string databaseFile, string outputDir)
    {
        // The server lives only for the using scope, so the synchronous Run has to finish before
        // Scan returns.
        using var server = StandInServer.Start(databaseFile, 0);
        var connectionString = new SqlServerConnectionFactory().BuildConnectionStringFromConfig(WriteConfig(server.Port));
        // Uses default scoring options; the last argument becomes the assessment's GeneratedBy.
        return new ScanOrchestrationService(new ScoringOptions()).Run(connectionString, outputDir, "lordevex-cli");
    }

    [Fact]
    public async Task Scans_the_sample_database_and_saves_its_assessment()
    {
        var outputDir = Directory.CreateTempSubdirectory("lordevex-out-").FullName;

        var result = Scan(SampleDatabase, outputDir);

        var db = result.Database;
        Assert.Equal(4, db.Tables.Count);
        Assert.Equal(2, db.Views.Count);
        Assert.Equal(5, db.Procedures.Count);
        Assert.Equal(3, db.Functions.Count);
        var order = db.Tables.Single(t => t.Table == "Order");
        Assert.Equal(58000, order.RowCount);
        Assert.Equal(7, order.Columns.Count);
        // Index names keep the order in which the scan returned them.
        Assert.Equal(["PK_Order", "IX_Order_CustomerId"], order.Indexes);
        Assert.True(order.Columns.Single(c => c.ColumnName == "Total").IsComputed);
        // The raw -1 max-length marker is kept on the scanned column.
        Assert.Equal(-1, db.Tables.Single(t => t.Table == "Customer").Columns.Single(c => c.ColumnName == "Notes").MaxLength);
        Assert.True(db.HasLinkedServers);
        Assert.Equal(1, db.ClrObjects.Procedures);
        // Ten scored objects: 2 views + 5 procedures + 3 functions, with tables not counted.
        Assert.Equal(10, db.ComplexityStatistics.TotalObjects);
        // One EXTERNAL NAME clause scores 25.
        Assert.Equal(25, db.Procedures.Single(p => p.ProcedureName == "clr_SendMail").Complexity!.RuleScores["CLR EXTERNAL NAME"]);
        Assert.True(db.Procedures.Single(p => p.ProcedureName == "usp_Payroll").IsEncrypted);

        var assessment = await new AssessmentResultJsonSerializer().LoadAsync(result.AssessmentJsonPath);
        Assert.Equal(Path.Combine(outputDir, "assessment.json"), result.AssessmentJsonPath);
        Assert.Equal("SQLSTANDIN", assessment.Source.ServerName);
        Assert.Equal("SalesDb", assessment.Source.DatabaseName);
        Assert.Equal("16.0.2000.5", assessment.Source.SqlServerVersion);
        Assert.Equal("lordevex-cli", assessment.Metadata.GeneratedBy);
        Assert.Contains(assessment.Findings, f => f.Title == "CLR Assemblies Require Full Rewrite");
        Assert.Contains(assessment.Findings, f => f.Title == "Linked Server Dependencies Require Architectural Redesign");
        Assert.Contains(assessment.Findings, f => f.Title == "Encrypted Objects Cannot Be Statically Analysed");
        Assert.Contains(assessment.Findings, f => f.Title.StartsWith("Cursor-Based Processing"));
        Assert.Equal(7, assessment.Loe.Workstreams.Count);
        // A single CLR procedure gives the CLR workstream a non-zero maximum.
        Assert.True(assessment.Loe.Workstreams.Single(w => w.Workstream == "CLR Rewrites").MaxDays > 0);
    }

    [Fact]
    public void A_login_without_view_definition_is_refused_with_a_grant_for_it()
    {
        var deniedFile = Path.Combine(Directory.CreateTempSubdirectory("lordevex-").FullName, "denied.json");
        // Turns each one-row [1] result in the file into [0], matching its exact indentation and
        // \n breaks, so the permission query reads as denied.
        File.WriteAllText(deniedFile, File.ReadAllText(SampleDatabase).Replace("\"rows\": [\n        [1]\n      ]", "\"rows\": [\n        [0]\n      ]"));

        // The output folder does not matter here, because the scan stops at the permission check.
        var e = Assert.Throws<InsufficientPermissionException>(() => Scan(deniedFile, Path.GetTempPath()));

        // The help text grants the permission to the username from the config.
        Assert.Equal("GRANT VIEW DEFINITION TO [lordevex_scanner];", e.HelpText);
    }
}
