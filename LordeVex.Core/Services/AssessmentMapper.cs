/*
 * Turns a scanned DatabaseInfo and its scan context into an AssessmentResult report. Map first
 * counts encrypted views, procedures and functions. It then derives a 0–100 migration complexity
 * score with its Low/Medium/High label and ranks rule-level complexity drivers. Those shared
 * values feed the summary, complexity, risk and narrative sections, so every section works from
 * the same numbers. The effort estimate is computed last by LoeCalculator from the assembled
 * result. The numeric score's thresholds, weights and caps come from the ScoringOptions held for
 * the mapper's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;
using LordeVex.Core.Rules;

namespace LordeVex.Core.Services;

public class AssessmentMapper : IAssessmentMapper
{
    /// <summary>
    /// Read by the score calculation, the overall label, the risk level and the executive summary
    /// wording, and passed to LoeCalculator.
    /// </summary>
    private readonly ScoringOptions _opts;
    /// <summary>
    /// Marker written into the assumptions text of the placeholder estimate.
    /// </summary>
    private const string NotCalculated = "NotCalculated";

    public AssessmentMapper() : this(new ScoringOptions()) { }

    public AssessmentMapper(ScoringOptions options)
    {
        // A null options argument falls back to defaults instead of throwing.
        _opts = options ?? new ScoringOptions();
    }

    public AssessmentResult Map(DatabaseInfo db, ScanContext context)
    {
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(context);

        var encryptedCount = CountEncrypted(db);

        // Takes the encrypted count because any encrypted object adds blocker points to the score.
        var complexityScore = CalculateMigrationComplexityScore(db, encryptedCount);
        var overallComplexity = DetermineOverallComplexity(complexityScore);

        // Computed once and passed to the summary, complexity, risk, findings and recommendations,
        // so they all cite the same ranked drivers.
        var topDrivers = ComputeTopDrivers(db);

        var result = new AssessmentResult
        {
            Metadata = MapMetadata(context),
            Source = MapSource(context),
            Summary = MapSummary(overallComplexity, complexityScore, db, encryptedCount, topDrivers),
            Inventory = MapInventory(db),
            Complexity = MapComplexity(db, topDrivers),
            Risk = MapRisk(complexityScore, db, encryptedCount, topDrivers),
            Findings = NarrativeEngine.BuildFindings(db, topDrivers, encryptedCount),
            Recommendations = NarrativeEngine.BuildRecommendations(db, topDrivers, encryptedCount),
            Objects = MapObjects(db),
            GeneratedArtifacts = new GeneratedArtifacts()
        };

        // Assigned after the object initializer because the calculator takes the populated result
        // as its input.
        result.Loe = LoeCalculator.Calculate(result, _opts);

        return result;
    }

    private static AssessmentMetadata MapMetadata(ScanContext context)
    {
        // Each call creates a new identifier and reads the current UTC time, so mapping the same
        // scan twice gives different metadata.
        return new AssessmentMetadata
        {
            SchemaVersion = "1.0",
            AssessmentId = Guid.NewGuid(),
            GeneratedAtUtc = DateTime.UtcNow,
            GeneratedBy = context.GeneratedBy
        };
    }

    private static SourceSystemInfo MapSource(ScanContext context)
    {
        return new SourceSystemInfo
        {
            ServerName = context.ServerName,
            DatabaseName = context.DatabaseName,
            SqlServerVersion = context.SqlServerVersion,
            Edition = context.Edition,
            CollationName = context.CollationName,
            ScannedAtUtc = context.ScannedAtUtc
        };
    }

    private AssessmentSummary MapSummary(
        string overallComplexity, int complexityScore, DatabaseInfo db, int encryptedCount,
        List<ComplexityDriver> drivers)
    {
        // Key findings receive a minimal ComplexitySummary holding only the statistics' total and
        // High count, not the full summary built by MapComplexity.
        return new AssessmentSummary
        {
            OverallComplexity = overallComplexity,
            MigrationComplexityScore = complexityScore,
            ExecutiveSummary = BuildExecutiveSummary(complexityScore, overallComplexity, db),
            KeyFindings = NarrativeEngine.BuildKeyFindings(db,
                new ComplexitySummary { TotalScoredObjects = db.ComplexityStatistics.TotalObjects, High = new ComplexityBucket { Count = db.ComplexityStatistics.HighComplexityCount } },
                encryptedCount, drivers)
        };
    }

    private string BuildExecutiveSummary(int score, string complexity, DatabaseInfo db)
    {
        // Uses the same cut-offs as DetermineOverallComplexity. For example, with thresholds of 40
        // and 70, a score of 39 reads low, 40 to 69 reads moderate, and 70 or more reads
        // significant.
        var levelLabel = score < _opts.DatabaseComplexityMediumThreshold ? "low"
            : score < _opts.DatabaseComplexityHighThreshold ? "moderate" : "significant";
        // The complexity label is lowercased before insertion, so "High" becomes "high".
        return $"This database has {db.ComplexityStatistics.TotalObjects} scored objects with overall {complexity.ToLowerInvariant()} complexity. " +
               $"Migration complexity score is {score}/100, indicating {levelLabel} migration effort.";
    }

    private static InventorySummary MapInventory(DatabaseInfo db)
    {
        // TotalObjectCount adds only tables, views, procedures and functions. Triggers, indexes,
        // constraints and user-defined types are reported separately. Index, constraint and row
        // totals are summed across all tables.
        return new InventorySummary
        {
            TableCount = db.Tables.Count,
            ViewCount = db.Views.Count,
            ProcedureCount = db.Procedures.Count,
            FunctionCount = db.Functions.Count,
            TriggerCount = db.TriggerCount,
            IndexCount = db.Tables.Sum(t => t.Indexes.Count),
            ConstraintCount = db.Tables.Sum(t => t.Constraints.Count),
            UserDefinedTypeCount = db.UserDefinedTypeCount,
            TotalObjectCount = db.Tables.Count + db.Views.Count + db.Procedures.Count + db.Functions.Count,
            TotalRowCount = db.Tables.Sum(t => t.RowCount),
            HasLinkedServers = db.HasLinkedServers,
            HasClrAssemblies = db.HasClrAssemblies
        };
    }

    private static ComplexitySummary MapComplexity(DatabaseInfo db, List<ComplexityDriver> topDrivers)
    {
        var s = db.ComplexityStatistics;
        // AverageScore is set to 0 here. Bucket percentages are rounded to one decimal, so 33.333
        // becomes 33.3.
        return new ComplexitySummary
        {
            TotalScoredObjects = s.TotalObjects,
            AverageScore = 0,
            Low = new ComplexityBucket { Label = "Low", Count = s.LowComplexityCount, Percentage = Math.Round(s.LowComplexityPercentage, 1) },
            Medium = new ComplexityBucket { Label = "Medium", Count = s.MediumComplexityCount, Percentage = Math.Round(s.MediumComplexityPercentage, 1) },
            High = new ComplexityBucket { Label = "High", Count = s.HighComplexityCount, Percentage = Math.Round(s.HighComplexityPercentage, 1) },
            TopDrivers = topDrivers
        };
    }

    // ── Single-pass driver aggregation ────────────────────────────────────────────

    private static List<ComplexityDriver> ComputeTopDrivers(DatabaseInfo db, int topN = 10)
    {
        // Keyed by rule name, compared without regard to case. Each entry holds total points plus
        // the counts of procedures, views and functions that scored that rule.
        var agg = new Dictionary<string, (int score, int byProc, int byView, int byFunc)>(StringComparer.OrdinalIgnoreCase);

        // Skips objects without a complexity result and rules scoring zero or less. A missing
        // entry reads as all zeros, so the first positive hit creates it.
        static void Acc(string objectType, ComplexityResult? cr, Dictionary<string, (int score, int byProc, int byView, int byFunc)> agg)
        {
            if (cr == null) return;
            foreach (var (name, pts) in cr.RuleScores)
            {
                if (pts <= 0) continue;
                agg.TryGetValue(name, out var e);
                // For example, a rule scoring 5 in one procedure and 3 in one view ends as (8, 1,
                // 1, 0).
                agg[name] = (e.score + pts,
                             e.byProc + (objectType == "Procedure" ? 1 : 0),
                             e.byView + (objectType == "View" ? 1 : 0),
                             e.byFunc + (objectType == "Function" ? 1 : 0));
            }
        }

        foreach (var p in db.Procedures) Acc("Procedure", p.Complexity, agg);
        foreach (var v in db.Views)      Acc("View",      v.Complexity, agg);
        foreach (var f in db.Functions)  Acc("Function",  f.Complexity, agg);

        // Sort by (impact weight DESC, points DESC) — impact is the primary signal.
        // Sorting by raw points alone allows a single-occurrence High-impact driver to
        // rank below high-frequency Low-impact drivers.
        return agg
            .Select(kvp =>
            {
                // Description and impact come from DriverCatalog, looked up by the aggregated rule
                // name.
                var m = DriverCatalog.Get(kvp.Key);
                var (score, byProc, byView, byFunc) = kvp.Value;
                // AffectedObjectCount is the sum of the three per-type counts, so the example
                // above gives 2.
                return new ComplexityDriver
                {
                    RuleName             = kvp.Key,
                    Description          = m.Description,
                    MigrationImpact      = m.Impact,
                    TotalScore           = score,
                    AffectedObjectCount  = byProc + byView + byFunc,
                    AffectedProcedures   = byProc,
                    AffectedViews        = byView,
                    AffectedFunctions    = byFunc
                };
            })
            .OrderByDescending(d => ImpactWeight(d.MigrationImpact))
            .ThenByDescending(d => d.TotalScore)
            .Take(topN)
            .ToList();
    }

    /// <summary>
    /// Matching is case-sensitive. Any other impact string weighs 0 and ranks below Low.
    /// </summary>
    private static int ImpactWeight(string impact) => impact switch
    {
        "High" => 3,
        "Medium" => 2,
        "Low" => 1,
        _ => 0
    };

    private RiskAssessment MapRisk(int complexityScore, DatabaseInfo db, int encryptedCount, List<ComplexityDriver> drivers)
    {
        // Uses the same comparisons and the same score as DetermineOverallComplexity, so the risk
        // level always equals the overall complexity label.
        var risk = complexityScore >= _opts.DatabaseComplexityHighThreshold ? "High"
            : complexityScore >= _opts.DatabaseComplexityMediumThreshold ? "Medium"
            : "Low";

        return new RiskAssessment
        {
            OverallRiskLevel = risk,
            RiskDrivers = NarrativeEngine.BuildRiskDrivers(db, drivers, encryptedCount)
        };
    }

    /// <summary>
    /// Returns a zero-day estimate with an empty workstream list, marked with the NotCalculated
    /// text in its assumptions.
    /// </summary>
    private static LoeEstimate MapLoePlaceholder()
    {
        return new LoeEstimate
        {
            TotalMinDays = 0,
            TotalMaxDays = 0,
            Workstreams = new List<LoeWorkstreamEstimate>(),
            Assumptions = NotCalculated
        };
    }

    /// <summary>
    /// Output order is tables, then views, procedures and functions. Tables always get null
    /// complexity, while the others map their own complexity result, which may also be null.
    /// </summary>
    private static List<AssessmentObject> MapObjects(DatabaseInfo db)
    {
        var list = new List<AssessmentObject>();
        foreach (var t in db.Tables)
        {
            list.Add(new AssessmentObject
            {
                ObjectType = "Table",
                Schema = t.Schema,
                Name = t.Table,
                Complexity = null
            });
        }
        foreach (var v in db.Views)
        {
            list.Add(new AssessmentObject
            {
                ObjectType = "View",
                Schema = v.SchemaName,
                Name = v.ViewName,
                Complexity = MapObjectComplexity(v.Complexity)
            });
        }
        foreach (var p in db.Procedures)
        {
            list.Add(new AssessmentObject
            {
                ObjectType = "Procedure",
                Schema = p.SchemaName,
                Name = p.ProcedureName,
                Complexity = MapObjectComplexity(p.Complexity)
            });
        }
        foreach (var f in db.Functions)
        {
            list.Add(new AssessmentObject
            {
                ObjectType = "Function",
                Schema = f.SchemaName,
                Name = f.FunctionName,
                Complexity = MapObjectComplexity(f.Complexity)
            });
        }
        return list;
    }

    /// <summary>
    /// Drivers keep only rule names with positive points, in the enumeration order of the result's
    /// RuleScores.
    /// </summary>
    private static ObjectComplexity? MapObjectComplexity(ComplexityResult? cr)
    {
        if (cr == null) return null;
        return new ObjectComplexity
        {
            Level = cr.Level,
            Score = cr.TotalScore,
            Drivers = cr.RuleScores.Where(kvp => kvp.Value > 0).Select(kvp => kvp.Key).ToList()
        };
    }

    // ── Migration complexity score ──────────────────────────────────────────────
    // Weighted composite — breadth of complexity distribution + depth of peak complexity
    // + fixed blocker bonus + concentration of high-complexity objects.

    /// <summary>
    /// Composite migration complexity score (0–100).
    /// Components:
    ///   1. Distribution breadth  — weighted % of High/Medium objects (capped)
    ///   2. Peak score bonus      — average of the top highest-scored objects divided by a configured divisor (capped)
    ///   3. Blocker bonus         — CLR, Linked Servers, Encrypted code as flat points (capped)
    ///   4. Concentration bonus   — % of total complexity score concentrated in the top objects (capped)
    /// </summary>
    private int CalculateMigrationComplexityScore(DatabaseInfo db, int encryptedCount)
    {
        // Holds the scores of views, procedures and functions that have a complexity result,
        // sorted highest first. Tables and unscored objects are excluded, and an empty list makes
        // the score 0.
        var scores = GetAllSortedObjectScores(db);
        var totalObjects = scores.Count;

        if (totalObjects == 0) return 0;

        var stats = db.ComplexityStatistics;

        // ── 1. Distribution breadth (0–Xmax points, weighted) ──────────────────
        var highPct = stats.HighComplexityPercentage;
        var medPct = stats.MediumComplexityPercentage;
        // Sums the weighted percentages, then applies the cap. For example, High 20% and Medium
        // 30% with weights 1.0 and 0.5 give 35 raw points before the cap.
        var distPoints = Math.Min(_opts.DistributionMaxPoints,
            highPct * _opts.DistributionHighWeight + medPct * _opts.DistributionMediumWeight);

        // ── 2. Peak score bonus (0–Xmax points) ──────────────────────────────
        // Average of the top-N highest scores → high average proves at least one dense object
        var peakN = Math.Max(1, Math.Min(_opts.PeakTopN, stats.HighComplexityCount > 0 ? stats.HighComplexityCount : 1));
        // peakN is the High count limited to PeakTopN, or 1 when nothing is High. The list is
        // non-empty here, so Average has at least one value. For example, top scores 60 and 50
        // with peakN 2 average 55, which is then divided by the divisor and capped.
        var avgPeak = scores.Take(peakN).Average();
        var peakPoints = Math.Min(_opts.PeakScoreMaxPoints, avgPeak / _opts.PeakScoreDivisor);

        // ── 3. Blocker bonus (0–Xmax points) ──────────────────────────────────────
        var blockerPoints = 0.0;
        if (db.HasClrAssemblies) blockerPoints += _opts.BlockerClrPoints;
        if (db.HasLinkedServers) blockerPoints += _opts.BlockerLinkedServerPoints;
        if (encryptedCount > 0) blockerPoints += _opts.BlockerEncryptedPoints;
        // Each flag adds its own points, and the total is capped afterwards, so all three blockers
        // together cannot exceed BlockerMaxPoints.
        blockerPoints = Math.Min(_opts.BlockerMaxPoints, blockerPoints);

        // ── 4. Concentration bonus (0–Xmax points) ──────────────────────────────
        // If the total complexity score is dominated by the top objects → extra weight
        var concentrationPoints = 0.0;
        // Concentration points require at least one High object and at least two scored objects;
        // otherwise they stay 0.
        if (stats.HighComplexityCount > 0 && totalObjects > 1)
        {
            var topN = Math.Min(_opts.ConcentrationTopN, totalObjects);
            var topNSum = scores.Take(topN).Sum();
            var totalSum = scores.Sum();
            // Skips the division when the scores sum to zero.
            if (totalSum > 0)
            {
                // For example, a top sum of 300 out of a total of 400 gives 75%. The excess over
                // the threshold percentage is divided by the scale divisor, floored at 0 and
                // capped.
                var concentrationPct = (double)topNSum / totalSum * 100.0;
                concentrationPoints = Math.Min(_opts.ConcentrationMaxPoints,
                    Math.Max(0, (concentrationPct - _opts.ConcentrationThresholdPct) / _opts.ConcentrationScaleDivisor));
            }
        }

        // Each component is capped on its own, so the sum can exceed 100 until the final clamp.
        var score = distPoints + peakPoints + blockerPoints + concentrationPoints;

        // Final clamp: small DB (< N objects) with no blockers capped at Low (≤ MediumThreshold-1)
        if (totalObjects < _opts.MinScoredObjectsForNonLow && !db.HasClrAssemblies && !db.HasLinkedServers && encryptedCount == 0)
        {
            // Holds a small, blocker-free database one point below the Medium threshold, so it is
            // labelled Low. A threshold of 40 caps the score at 39.
            score = Math.Min(score, _opts.DatabaseComplexityMediumThreshold - 1);
        }

        // Clamps to 0–100 and then rounds with Math.Round's default to-even rule, so 39.5 becomes
        // 40 and 40.5 also becomes 40.
        return (int)Math.Round(Math.Clamp(score, 0, 100));
    }

    private static IReadOnlyList<int> GetAllSortedObjectScores(DatabaseInfo db)
    {
        var scores = new List<int>();

        scores.AddRange(db.Views.Where(v => v.Complexity != null).Select(v => v.Complexity!.TotalScore));
        scores.AddRange(db.Procedures.Where(p => p.Complexity != null).Select(p => p.Complexity!.TotalScore));
        scores.AddRange(db.Functions.Where(f => f.Complexity != null).Select(f => f.Complexity!.TotalScore));

        // The descending order lets the callers' Take calls pick the highest scores.
        scores.Sort(static (a, b) => b.CompareTo(a)); // descending
        return scores;
    }

    private string DetermineOverallComplexity(int complexityScore)
    {
        if (complexityScore >= _opts.DatabaseComplexityHighThreshold) return "High";
        if (complexityScore >= _opts.DatabaseComplexityMediumThreshold) return "Medium";
        return "Low";
    }

    // ── Counting helpers ──────────────────────────────────────────────────────────

    private static int CountEncrypted(DatabaseInfo db)
    {
        // Tables are not checked. Each encrypted view, procedure or function counts once.
        int c = 0;
        foreach (var v in db.Views)      if (v.IsEncrypted) c++;
        foreach (var p in db.Procedures) if (p.IsEncrypted) c++;
        foreach (var f in db.Functions)  if (f.IsEncrypted) c++;
        return c;
    }

    private static List<string> CollectEncryptedObjectNames(DatabaseInfo db)
    {
        // Entries take the form Type:schema.name, for example Procedure:dbo.GetOrders.
        var results = new List<string>();
        foreach (var v in db.Views)      if (v.IsEncrypted) results.Add($"View:{v.SchemaName}.{v.ViewName}");
        foreach (var p in db.Procedures) if (p.IsEncrypted) results.Add($"Procedure:{p.SchemaName}.{p.ProcedureName}");
        foreach (var f in db.Functions)  if (f.IsEncrypted) results.Add($"Function:{f.SchemaName}.{f.FunctionName}");
        return results;
    }

    private static List<string> CollectHighComplexityObjectNames(DatabaseInfo db)
    {
        var results = new List<string>();
        // Objects without a complexity result compare as not High through the null-conditional
        // access, so they are skipped.
        foreach (var v in db.Views)      if (v.Complexity?.Level == ComplexityLevel.High) results.Add($"View:{v.SchemaName}.{v.ViewName}");
        foreach (var p in db.Procedures) if (p.Complexity?.Level == ComplexityLevel.High) results.Add($"Procedure:{p.SchemaName}.{p.ProcedureName}");
        foreach (var f in db.Functions)  if (f.Complexity?.Level == ComplexityLevel.High) results.Add($"Function:{f.SchemaName}.{f.FunctionName}");
        return results;
    }
}
