/*
 * Runs one end-to-end scan. It opens a SQL Server connection and calls
 * DatabasePermissionValidator.ValidateViewDefinition. It then reads metadata with
 * SqlServerScanner, gathers server details and maps everything to an AssessmentResult using the
 * scoring options. Last, it writes the result as assessment.json. The same open connection is
 * passed to each step and disposed when Run returns or throws. Progress text goes to an optional
 * callback, and ScanResult returns the scanned model, the assessment and the saved path.
 */
using Microsoft.Data.SqlClient;
using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;
using LordeVex.Core.Scanning;
using LordeVex.Core.Services;
using LordeVex.Core.Rules;
using LordeVex.Infrastructure.Configuration;
using LordeVex.Infrastructure.FileSystem;
using LordeVex.Infrastructure.Sql;

namespace LordeVex.Infrastructure.Services;

/// <summary>
/// Orchestrates a full SQL Server scan and serialises the result.
/// </summary>
public class ScanOrchestrationService
{
    private readonly ScoringOptions _scoringOptions;
    private readonly AssessmentResultJsonSerializer _serializer = new();

    /// <summary>
    /// Reads options from appsettings.json beside the binary, overridden by LORDEVEX_ environment
    /// variables.
    /// </summary>
    public ScanOrchestrationService() : this(ScoringOptionsLoader.Load()) { }

    public ScanOrchestrationService(ScoringOptions scoringOptions)
    {
        // A null argument falls back to default ScoringOptions rather than throwing.
        _scoringOptions = scoringOptions ?? new ScoringOptions();
    }

    /// <summary>
    /// Opens the database, scans metadata, builds the assessment and saves it to
    /// <paramref name="outputDir"/>/assessment.json.
    /// <paramref name="progress"/> is called with human-readable progress messages.
    /// </summary>
    public ScanResult Run(
        string connectionString,
        string outputDir,
        string generatedBy = "lordevex",
        Action<string>? progress = null)
    {
        progress?.Invoke("Opening connection…");

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        progress?.Invoke("Checking permissions…");
        // Runs before scanning, so a failure here stops the run before any metadata is read.
        DatabasePermissionValidator.ValidateViewDefinition(connection);

        progress?.Invoke("Scanning metadata…");
        var scanner = new SqlServerScanner(connection);
        var database = scanner.Scan();

        progress?.Invoke($"  Tables    : {database.Tables.Count}");
        progress?.Invoke($"  Views     : {database.Views.Count}");
        progress?.Invoke($"  Procedures: {database.Procedures.Count}");
        progress?.Invoke($"  Functions : {database.Functions.Count}");

        progress?.Invoke("Building assessment…");
        var scanContext = ScanContextBuilder.Build(connection, generatedBy);
        var mapper = new AssessmentMapper(_scoringOptions);
        var assessment = mapper.Map(database, scanContext);

        Directory.CreateDirectory(outputDir);
        var filePath = Path.Combine(outputDir, "assessment.json");
        // Run is synchronous, so it blocks on the async save; an I/O failure surfaces here as its
        // original exception, not wrapped.
        _serializer.SaveAsync(assessment, filePath).GetAwaiter().GetResult();

        progress?.Invoke($"✓ Assessment saved: {filePath}");
        progress?.Invoke($"  Complexity score: {assessment.Summary.MigrationComplexityScore}/100");

        return new ScanResult(database, assessment, filePath);
    }
}

/// <summary>
/// Carries the outcome of a <see cref="ScanOrchestrationService.Run"/> call.
/// </summary>
/// <param name="AssessmentJsonPath">Path to the saved <c>assessment.json</c> file.</param>
public sealed record ScanResult(
    DatabaseInfo Database,
    AssessmentResult Assessment,
    string AssessmentJsonPath);
