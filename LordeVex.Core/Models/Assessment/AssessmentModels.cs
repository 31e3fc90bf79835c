/*
 * Plain data types that together describe one migration assessment, with AssessmentResult as the
 * root that groups every section. They carry no logic and compute nothing from one another. Every
 * list starts empty and every nested object except AssessmentObject.Complexity starts constructed,
 * so a new result can be filled in or serialized without null checks on those members.
 * Non-nullable strings start empty (SchemaVersion starts as "1.0"), while notes, summaries,
 * assumptions and artifact paths are nullable and start null.
 */
namespace LordeVex.Core.Models.Assessment;

public class AssessmentMetadata
{
    public string SchemaVersion { get; set; } = "1.0";
    /// <summary>
    /// Each new instance gets a fresh random Guid, so two results built from the same scan still
    /// differ here unless the value is overwritten.
    /// </summary>
    public Guid AssessmentId { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Captured once, when the object is constructed, not when it is saved; DateTime.UtcNow gives a
    /// value whose Kind is Utc.
    /// </summary>
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;
    public string GeneratedBy { get; set; } = string.Empty;
    public string? Notes { get; set; }
}

public class AssessmentResult
{
    public AssessmentMetadata Metadata { get; set; } = new();
    public SourceSystemInfo Source { get; set; } = new();
    public AssessmentSummary Summary { get; set; } = new();
    public InventorySummary Inventory { get; set; } = new();
    public ComplexitySummary Complexity { get; set; } = new();
    public RiskAssessment Risk { get; set; } = new();
    public LoeEstimate Loe { get; set; } = new();
    public List<AssessmentFinding> Findings { get; set; } = new();
    public List<AssessmentRecommendation> Recommendations { get; set; } = new();
    public List<AssessmentObject> Objects { get; set; } = new();
    public GeneratedArtifacts GeneratedArtifacts { get; set; } = new();
}

public class AssessmentSummary
{
    /// <summary>
    /// A free string rather than ComplexityLevel, so the type does not limit which values it can
    /// hold.
    /// </summary>
    public string OverallComplexity { get; set; } = string.Empty;
    public int MigrationComplexityScore { get; set; }
    public string? ExecutiveSummary { get; set; }
    public List<string> KeyFindings { get; set; } = new();
}

public class ObjectComplexity
{
    /// <summary>
    /// Level and Score are set independently; nothing here keeps the level consistent with the
    /// score.
    /// </summary>
    public ComplexityLevel Level { get; set; }
    public int Score { get; set; }
    public List<string> Drivers { get; set; } = new();
}

public class ComplexityBucket
{
    public int Count { get; set; }
    /// <summary>
    /// Stored, not derived from Count, so it has to be set alongside Count whenever the count
    /// changes.
    /// </summary>
    public double Percentage { get; set; }
    public string Label { get; set; } = string.Empty;
}

public class ComplexitySummary
{
    /// <summary>
    /// Nothing checks that the Low, Medium and High counts add up to this total.
    /// </summary>
    public int TotalScoredObjects { get; set; }
    public double AverageScore { get; set; }
    public ComplexityBucket Low { get; set; } = new();
    public ComplexityBucket Medium { get; set; } = new();
    public ComplexityBucket High { get; set; } = new();
    public List<ComplexityDriver> TopDrivers { get; set; } = new();
}

public class RiskAssessment
{
    public string OverallRiskLevel { get; set; } = string.Empty;
    public List<RiskDriver> RiskDrivers { get; set; } = new();
    public string? RiskNotes { get; set; }
}

public class LoeWorkstreamEstimate
{
    public string Workstream { get; set; } = string.Empty;
    /// <summary>
    /// MinDays and MaxDays form a range, but nothing here enforces MinDays &lt;= MaxDays.
    /// </summary>
    public double MinDays { get; set; }
    public double MaxDays { get; set; }
    public string? Notes { get; set; }
}

public class LoeEstimate
{
    public List<LoeWorkstreamEstimate> Workstreams { get; set; } = new();
    /// <summary>
    /// Stored totals, not sums over Workstreams, so they must be updated whenever a workstream
    /// estimate changes.
    /// </summary>
    public double TotalMinDays { get; set; }
    public double TotalMaxDays { get; set; }
    public string? Assumptions { get; set; }
}

public class GeneratedArtifacts
{
    /// <summary>
    /// Null means no path has been recorded for that artifact.
    /// </summary>
    public string? DdlScriptPath { get; set; }
    public string? ReportPath { get; set; }
    public string? JsonExportPath { get; set; }
    public List<string> AdditionalFiles { get; set; } = new();
}

/// <summary>
/// The scanned server and database, as the scan context read them.
/// </summary>
public class SourceSystemInfo
{
    public string ServerName { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string SqlServerVersion { get; set; } = string.Empty;
    public string Edition { get; set; } = string.Empty;
    public string CollationName { get; set; } = string.Empty;
    public DateTime ScannedAtUtc { get; set; }
}

/// <summary>
/// Object counts of the scanned database.
/// </summary>
public class InventorySummary
{
    public int TableCount { get; set; }
    public int ViewCount { get; set; }
    public int ProcedureCount { get; set; }
    public int FunctionCount { get; set; }
    public int TriggerCount { get; set; }
    public int IndexCount { get; set; }
    public int ConstraintCount { get; set; }
    public int UserDefinedTypeCount { get; set; }
    /// <summary>
    /// Stored on its own rather than summed from the per-type counts above; long leaves room for
    /// row totals beyond the int range.
    /// </summary>
    public int TotalObjectCount { get; set; }
    public long TotalRowCount { get; set; }
    public bool HasLinkedServers { get; set; }
    public bool HasClrAssemblies { get; set; }
}

/// <summary>
/// One rule's points summed over all scored objects, with the objects it touched by type.
/// </summary>
public class ComplexityDriver
{
    public string RuleName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string MigrationImpact { get; set; } = string.Empty;
    public int TotalScore { get; set; }
    /// <summary>
    /// Kept separate from the per-type counts below, with no check that those add up to it.
    /// </summary>
    public int AffectedObjectCount { get; set; }
    public int AffectedProcedures { get; set; }
    public int AffectedViews { get; set; }
    public int AffectedFunctions { get; set; }
}

/// <summary>
/// A named migration risk with its severity.
/// </summary>
public class RiskDriver
{
    public string Name { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int AffectedObjectCount { get; set; }
}

/// <summary>
/// A numbered finding (F001, F002, ...) of the assessment.
/// </summary>
public class AssessmentFinding
{
    public string FindingId { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public List<string> AffectedObjects { get; set; } = new();
}

/// <summary>
/// A numbered recommendation (R001, R002, ...) of the assessment.
/// </summary>
public class AssessmentRecommendation
{
    public string RecommendationId { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    /// <summary>
    /// Links are plain FindingId strings; nothing checks that a matching finding exists.
    /// </summary>
    public List<string> RelatedFindingIds { get; set; } = new();
}

/// <summary>
/// One scanned object; tables carry no complexity.
/// </summary>
public class AssessmentObject
{
    public string ObjectType { get; set; } = string.Empty;
    public string Schema { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public ObjectComplexity? Complexity { get; set; }
}
