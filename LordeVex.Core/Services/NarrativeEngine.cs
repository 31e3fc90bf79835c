/*
 * Turns a database description, a complexity summary, an encrypted-object count and a list of
 * scored complexity drivers into four report sections: key-finding sentences, risk entries,
 * numbered findings and numbered recommendations. Each builder is stateless and independent of the
 * others. Each one first emits structural items from DatabaseInfo flags, then walks the drivers,
 * choosing a per-rule text template by each driver's RuleName, and then appends count-based items.
 * The finding and recommendation builders number their items with a local counter passed by
 * reference into the per-driver helpers, so IDs run without gaps across structural, driver and
 * summary items. In three builders, drivers are visited by ImpactWeight and then TotalScore, both
 * descending.
 */
using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;

namespace LordeVex.Core.Services;

/// <summary>
/// Deterministic narrative assessment engine.
///
/// Converts the raw complexity driver results into a structured narrative
/// package — key findings, risk drivers, findings list, and recommendations —
/// without any external dependency or AI service.
/// All outputs are derived from pattern-matching on scored driver results.
/// </summary>
internal static class NarrativeEngine
{
    // ------------------------------------------------------------------ //
    // Key Findings
    // ------------------------------------------------------------------ //

    internal static List<string> BuildKeyFindings(
        DatabaseInfo db,
        ComplexitySummary complexity,
        int encryptedCount,
        List<ComplexityDriver> drivers)
    {
        // Sentences are appended in a fixed order: structural blockers, up to three high-impact
        // drivers, error handling, the high-complexity share, and finally a fallback that is added
        // only when nothing else was.
        var findings = new List<string>();

        // Structural blockers (binary — always first if present)
        if (db.HasClrAssemblies)
        {
            // Presence is decided by HasClrAssemblies, while the number shown comes from
            // db.ClrObjects.Total; the two values are read independently.
            findings.Add(
                $"CLR assemblies detected ({db.ClrObjects.Total} object(s)) — " +
                "CLR execution is not supported in Snowflake and all affected modules must be rewritten.");
        }

        // Unlike the CLR sentence, this one carries no object count, because no linked-server
        // count is read here.
        if (db.HasLinkedServers)
        {
            findings.Add(
                $"Linked server dependencies detected — cross-instance data access requires " +
                $"architectural redesign before migration can proceed.");
        }

        // encryptedCount comes from the caller rather than from DatabaseInfo, and any value that
        // is not positive adds nothing.
        if (encryptedCount > 0)
        {
            findings.Add(
                $"{encryptedCount} encrypted object(s) identified — source definitions cannot be " +
                $"inspected; manual review and complexity re-assessment is required.");
        }

        // Top scored drivers that carry meaningful migration impact
        var topDrivers = drivers
            .Where(d => d.MigrationImpact == "High")
            .OrderByDescending(d => d.TotalScore)
            .Take(3);

        // topDrivers keeps only drivers whose MigrationImpact is exactly "High" (case-sensitive),
        // highest TotalScore first, at most three; with no such drivers the loop adds nothing.
        foreach (var driver in topDrivers)
        {
            // Every driver reaching here is "High", and BuildFindingSentence returns null only for
            // an unnamed rule whose impact is not "High", so each of these drivers yields a
            // sentence.
            var sentence = BuildFindingSentence(driver);
            if (sentence != null) findings.Add(sentence);
        }

        // Error-handling combined sentence (merges TRY/CATCH + RAISERROR/THROW)
        var errorHandlingDrivers = drivers
            .Where(d => d.RuleName == "TRY...CATCH Block" || d.RuleName == "RAISERROR/THROW")
            .ToList();

        // This counts matching entries, not distinct rule names. Two entries produce the merged
        // sentence, one produces that rule's own sentence, and zero or three or more add nothing.
        // An error-handling driver rated "High" can also appear among the top drivers above, so
        // its text may appear twice.
        if (errorHandlingDrivers.Count == 2)
        {
            // Example: TRY/CATCH in 14 objects and RAISERROR in 9 gives 23; an object containing
            // both patterns is counted in each.
            var combinedAffected = errorHandlingDrivers.Sum(d => d.AffectedObjectCount);
            findings.Add(
                $"SQL Server-specific error-handling patterns (TRY/CATCH and RAISERROR) detected " +
                $"across {combinedAffected} object(s) — these require adaptation for Snowflake's exception model.");
        }
        else if (errorHandlingDrivers.Count == 1)
        {
            // Both error-handling rule names have named arms in BuildFindingSentence, so this
            // returns a sentence whatever the driver's impact.
            var sentence = BuildFindingSentence(errorHandlingDrivers[0]);
            if (sentence != null) findings.Add(sentence);
        }

        // High-complexity objects
        if (complexity.High.Count > 0)
        {
            // Computes the share of high objects as a percentage rounded to one decimal: 5 of 30
            // gives 16.666…, which becomes 16.7. The guard returns 0 instead of dividing when
            // TotalScoredObjects is 0. Interpolation formats the double with the current culture,
            // so 15.0 prints as 15.
            var pct = complexity.TotalScoredObjects > 0
                ? Math.Round((double)complexity.High.Count / complexity.TotalScoredObjects * 100, 1)
                : 0;
            // Only the High collection's Count is reported; other complexity bands do not appear
            // in this section.
            findings.Add(
                $"{complexity.High.Count} high-complexity object(s) identified, representing " +
                $"{pct}% of analysed business logic and expected to require the most conversion effort.");
        }

        // Fallback
        if (findings.Count == 0)
        {
            // Reached only when there is no CLR, no linked server, no encrypted object, no "High"
            // driver, no error-handling driver and no high-complexity object. The wording still
            // calls complexity low when TotalScoredObjects is 0.
            findings.Add(
                $"No critical migration blockers detected across {complexity.TotalScoredObjects} " +
                $"scored objects. Migration complexity is assessed as low.");
        }

        // Because of the fallback, the returned list is never empty.
        return findings;
    }

    // ------------------------------------------------------------------ //
    // Risk Drivers
    // ------------------------------------------------------------------ //

    internal static List<RiskDriver> BuildRiskDrivers(
        DatabaseInfo db,
        List<ComplexityDriver> drivers,
        int encryptedCount)
    {
        // Structural risks come first, then driver risks in impact order, and the encrypted-object
        // risk comes last.
        var risks = new List<RiskDriver>();

        // Structural blockers — always surface first
        if (db.HasClrAssemblies)
        {
            // Structural blockers get a fixed "High" severity; the count is taken from
            // db.ClrObjects.Total.
            risks.Add(new RiskDriver
            {
                Name             = "CLR Assembly Dependencies",
                Severity         = "High",
                Description      =
                    "CLR assemblies have no Snowflake equivalent. All CLR-backed routines must " +
                    "be rewritten as JavaScript, Python, or Java UDFs, introducing significant " +
                    "rewrite risk.",
                AffectedObjectCount = db.ClrObjects.Total,
            });
        }

        if (db.HasLinkedServers)
        {
            // AffectedObjectCount is fixed at 0 here, since no per-object linked-server count is
            // read from DatabaseInfo.
            risks.Add(new RiskDriver
            {
                Name             = "Linked Server Integration",
                Severity         = "High",
                Description      =
                    "Linked server queries have no direct Snowflake equivalent. Cross-instance " +
                    "access patterns must be replaced with Snowflake data sharing, external tables, " +
                    "or ETL redesign — a non-trivial architectural change.",
                AffectedObjectCount = 0,
            });
        }

        // Complexity-driven risks — one per named driver, sorted by severity
        foreach (var d in drivers.OrderByDescending(d => ImpactWeight(d.MigrationImpact))
                                  .ThenByDescending(d => d.TotalScore))
        {
            // BuildRiskFromDriver gives each named rule a fixed Severity regardless of the
            // driver's own MigrationImpact. It returns null for "CLR EXTERNAL NAME", which the
            // structural CLR risk covers. For an unnamed rule it builds a risk only when impact is
            // "High" or "Medium", copying the driver's name, impact and description. Ties on
            // weight and score keep input order because LINQ ordering is stable.
            var risk = BuildRiskFromDriver(d);
            // Null results are dropped, so only drivers with a template or with at least "Medium"
            // impact appear.
            if (risk != null) risks.Add(risk);
        }

        // Encrypted objects as an explicit risk
        if (encryptedCount > 0)
        {
            // Severity is fixed at "Medium", and the count equals encryptedCount.
            risks.Add(new RiskDriver
            {
                Name             = "Encrypted Objects",
                Severity         = "Medium",
                Description      =
                    $"{encryptedCount} encrypted module(s) cannot be statically analysed. " +
                    $"Complexity may be underestimated; manual inspection is required before migration.",
                AffectedObjectCount = encryptedCount,
            });
        }

        // Final order: CLR, linked servers, drivers in sorted order, then encrypted objects.
        return risks;
    }

    // ------------------------------------------------------------------ //
    // Findings list
    // ------------------------------------------------------------------ //

    internal static List<AssessmentFinding> BuildFindings(
        DatabaseInfo db,
        List<ComplexityDriver> drivers,
        int encryptedCount)
    {
        // Structural findings take the lowest IDs, so when HasClrAssemblies is true the CLR
        // finding is F001; BuildRecommendations relies on that ID.
        var findings = new List<AssessmentFinding>();
        // Shared counter for FindingId. The D3 format pads to at least three digits, so 1 becomes
        // F001, 12 becomes F012 and 1000 becomes F1000.
        var id       = 1;

        if (db.HasClrAssemblies)
        {
            // id++ yields the current value and then increments, so the next finding gets the
            // following number.
            findings.Add(new AssessmentFinding
            {
                FindingId        = $"F{id++:D3}",
                Category         = "Compatibility",
                Severity         = "High",
                Title            = "CLR Assemblies Require Full Rewrite",
                Detail           =
                    $"{db.ClrObjects.Total} CLR-backed object(s) detected. CLR execution is not " +
                    $"supported in Snowflake. All affected routines must be rewritten as native " +
                    $"JavaScript, Python, or Java UDFs before migration can be completed.",
                AffectedObjects  = [],
            });
        }

        // The linked-server finding states no count in its detail.
        if (db.HasLinkedServers)
        {
            findings.Add(new AssessmentFinding
            {
                FindingId        = $"F{id++:D3}",
                Category         = "Compatibility",
                Severity         = "High",
                Title            = "Linked Server Dependencies Require Architectural Redesign",
                Detail           =
                    "Linked server references create cross-instance data access patterns that have " +
                    "no direct equivalent in Snowflake. Each dependency must be individually assessed " +
                    "and replaced with data sharing, external tables, or ETL ingestion.",
                AffectedObjects  = [],
            });
        }

        if (encryptedCount > 0)
        {
            // "Inspectability" is the category used only for encrypted objects.
            findings.Add(new AssessmentFinding
            {
                FindingId        = $"F{id++:D3}",
                Category         = "Inspectability",
                Severity         = "Medium",
                Title            = "Encrypted Objects Cannot Be Statically Analysed",
                Detail           =
                    $"{encryptedCount} encrypted module(s) were found. Complexity scoring for " +
                    $"these objects was estimated conservatively. Obtain unencrypted definitions " +
                    $"before proceeding with migration planning.",
                AffectedObjects  = [],
            });
        }

        // One finding per significant driver
        foreach (var d in drivers.OrderByDescending(x => ImpactWeight(x.MigrationImpact))
                                  .ThenByDescending(x => x.TotalScore))
        {
            // id is passed by reference so numbering continues through the driver findings. The
            // helper increments it only in arms that build a finding, so a null result consumes no
            // number. Example: CLR and encrypted take F001 and F002, a cursor driver takes F003, a
            // "Low" custom rule takes nothing, and MERGE takes F004.
            var finding = BuildFindingFromDriver(d, ref id);
            if (finding != null) findings.Add(finding);
        }

        // High-complexity summary finding
        var highCount = db.ComplexityStatistics.HighComplexityCount;
        // This count and percentage come from db.ComplexityStatistics, not from the
        // ComplexitySummary that BuildKeyFindings reads, so the two sections report different
        // figures if those sources disagree.
        if (highCount > 0)
        {
            // Uses the same rounding as BuildKeyFindings: 7 of 40 gives 17.5, and a zero total
            // gives 0.
            var pct = db.ComplexityStatistics.TotalObjects > 0
                ? Math.Round((double)highCount / db.ComplexityStatistics.TotalObjects * 100, 1)
                : 0;
            // Severity is "Medium" here even though the finding concerns high-complexity objects.
            findings.Add(new AssessmentFinding
            {
                FindingId        = $"F{id++:D3}",
                Category         = "Complexity",
                Severity         = "Medium",
                Title            = "High-Complexity Objects Require Priority Attention",
                Detail           =
                    $"{highCount} object(s) ({pct}% of scored business logic) reached high complexity " +
                    $"thresholds. These objects are expected to require the most conversion effort " +
                    $"and should be assigned to experienced migration engineers.",
                AffectedObjects  = [],
            });
        }

        // The list can be empty when no flag, driver or count triggers an entry.
        return findings;
    }

    // ------------------------------------------------------------------ //
    // Recommendations
    // ------------------------------------------------------------------ //

    internal static List<AssessmentRecommendation> BuildRecommendations(
        DatabaseInfo db,
        List<ComplexityDriver> drivers,
        int encryptedCount)
    {
        // Recommendation order is CLR, linked servers, driver-based entries, high-complexity
        // objects, then encrypted objects. This differs from BuildFindings, where encrypted
        // objects come before the drivers.
        var recs = new List<AssessmentRecommendation>();
        // This counter is separate from the finding IDs and produces R001 onward in the same D3
        // format.
        var id   = 1;

        if (db.HasClrAssemblies)
        {
            // "F001" matches the CLR finding ID that BuildFindings produces for the same
            // DatabaseInfo, because the CLR finding is numbered first there; reordering the
            // structural findings there would break this link.
            recs.Add(new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Rewrite All CLR Objects as Snowflake UDFs",
                Detail            =
                    "Inventory every CLR-backed routine and map each to an equivalent Snowflake UDF " +
                    "in JavaScript, Python, or Java. Validate behaviour through unit tests before " +
                    "migration. Allocate dedicated engineering capacity — CLR rewrites carry the " +
                    "highest per-object effort.",
                RelatedFindingIds = ["F001"],
            });
        }

        if (db.HasLinkedServers)
        {
            // This pairs with the linked-server finding but, like every recommendation other than
            // CLR, leaves RelatedFindingIds empty.
            recs.Add(new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Resolve Linked Server Dependencies Before Migration",
                Detail            =
                    "Map all linked server references to their target databases and determine whether " +
                    "each dependency can be replaced by Snowflake data sharing, an external stage, or " +
                    "an ETL pipeline. Resolve these dependencies in a pre-migration sprint to avoid " +
                    "blocking the main migration wave.",
                RelatedFindingIds = [],
            });
        }

        // One recommendation per significant scored driver
        bool hasHighImpactPattern   = false;
        // These flags start false on each call and are passed by reference into
        // BuildRecommendationFromDriver, where the guard helpers set them so each grouped pattern
        // yields at most one recommendation per call.
        bool hasErrorHandling        = false;
        bool hasXmlPattern           = false;

        // Sort order decides the guards: within a group, the first driver in impact-then-score
        // order takes the single recommendation slot.
        foreach (var driver in drivers
                               .OrderByDescending(x => ImpactWeight(x.MigrationImpact))
                               .ThenByDescending(x => x.TotalScore))
        {
            // The call may change id and all three flags; a null result leaves id unchanged.
            var rec = BuildRecommendationFromDriver(
                driver, ref id, ref hasHighImpactPattern, ref hasErrorHandling, ref hasXmlPattern);
            if (rec != null) recs.Add(rec);
        }

        // Emitted from the count alone; unlike the matching finding, no percentage is shown.
        if (db.ComplexityStatistics.HighComplexityCount > 0)
        {
            recs.Add(new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "Medium",
                Title             = "Target High-Complexity Objects Early in the Migration Wave",
                Detail            =
                    $"Assign {db.ComplexityStatistics.HighComplexityCount} high-complexity " +
                    $"object(s) to senior engineers at the start of the migration. Early conversion " +
                    $"reduces schedule uncertainty and surfaces design issues while remediation " +
                    $"options are still available.",
                RelatedFindingIds = [],
            });
        }

        // Encrypted objects come last here, whereas in BuildFindings they precede the driver
        // entries.
        if (encryptedCount > 0)
        {
            recs.Add(new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "Medium",
                Title             = "Obtain Unencrypted Object Definitions Before Migration Planning",
                Detail            =
                    $"{encryptedCount} encrypted module(s) could not be inspected. Complexity " +
                    $"scores for these objects are estimated. Obtain unencrypted definitions from " +
                    $"version control or source access before finalising migration scope and effort.",
                RelatedFindingIds = [],
            });
        }

        // The list may be empty.
        return recs;
    }

    // ------------------------------------------------------------------ //
    // Private helpers — sentence / card text per driver
    // ------------------------------------------------------------------ //

    private static string? BuildFindingSentence(ComplexityDriver d)
    {
        // Named rules get tailored wording whatever their impact. Any other rule gets a generic
        // sentence only when its impact is exactly "High"; otherwise the result is null, which
        // callers skip.
        return d.RuleName switch
        {
            "Cross-Database Reference" =>
                $"Cross-database dependencies detected across {d.AffectedObjectCount} object(s) — " +
                $"these references must be resolved through Snowflake data sharing or ETL redesign.",

            "Cursor Usage" =>
                $"Cursor-based row-by-row processing identified in {d.AffectedObjectCount} object(s) — " +
                $"each cursor must be rewritten using set-based SQL idioms.",

            "MERGE Statement" =>
                $"SQL Server MERGE statements found in {d.AffectedObjectCount} object(s) — " +
                $"Snowflake MERGE semantics differ and each statement requires individual validation.",

            "Linked Server Access" =>
                $"Linked server access patterns detected in {d.AffectedObjectCount} object(s) — " +
                $"no direct Snowflake equivalent exists; ETL or data-sharing alternatives are required.",

            "CLR EXTERNAL NAME" =>
                $"CLR-backed routines detected ({d.AffectedObjectCount} object(s)) — " +
                $"full rewrites as Snowflake UDFs are required.",

            "XML Processing" =>
                $"SQL Server XML processing logic found in {d.AffectedObjectCount} object(s) — " +
                $"must be reimplemented using Snowflake VARIANT and semi-structured data capabilities.",

            "Temp Table Usage" =>
                $"Temporary table usage detected in {d.AffectedObjectCount} object(s) — " +
                $"replace with CTEs, transient tables, or staging objects in Snowflake.",

            "TRY...CATCH Block" =>
                $"TRY/CATCH error-handling blocks found in {d.AffectedObjectCount} object(s) — " +
                $"require adaptation for Snowflake's exception model.",

            "RAISERROR/THROW" =>
                $"Custom error-raising via RAISERROR/THROW detected in {d.AffectedObjectCount} object(s) — " +
                $"Snowflake error-handling must be redesigned.",

            _ =>
                d.MigrationImpact == "High"
                    ? $"{d.RuleName} detected in {d.AffectedObjectCount} object(s) and requires attention during migration."
                    : null,
        };
    }

    // ------------------------------------------------------------------ //
    // Private helpers — typed section objects per driver
    // ------------------------------------------------------------------ //

    private static RiskDriver? BuildRiskFromDriver(ComplexityDriver d) => d.RuleName switch
    {
        "Cross-Database Reference" => new RiskDriver
        {
            Name                = "Cross-Database Dependencies",
            Severity            = "High",
            Description         =
                $"Cross-database references found in {d.AffectedObjectCount} object(s). " +
                $"These patterns require redesign of data access architecture in Snowflake, typically " +
                $"through data sharing agreements or ETL pipelines.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "Cursor Usage" => new RiskDriver
        {
            Name                = "Cursor-Based Processing",
            Severity            = "High",
            Description         =
                $"Cursor-based row-by-row logic found in {d.AffectedObjectCount} object(s). " +
                $"Conversion to set-based SQL may require significant logic restructuring and " +
                $"increases manual testing requirements.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "MERGE Statement" => new RiskDriver
        {
            Name                = "MERGE Statement Semantics",
            Severity            = "High",
            Description         =
                $"SQL Server MERGE semantics differ from Snowflake in key areas. " +
                $"{d.AffectedObjectCount} affected object(s) require individual validation " +
                $"and testing to confirm correctness after conversion.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "Linked Server Access" => new RiskDriver
        {
            Name                = "Linked Server Access Patterns",
            Severity            = "High",
            Description         =
                $"Linked server queries found in {d.AffectedObjectCount} object(s). " +
                $"Snowflake has no linked server concept; each dependency must be replaced " +
                $"with Snowflake data sharing, external tables, or ETL ingestion.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "XML Processing" => new RiskDriver
        {
            Name                = "XML Processing Logic",
            Severity            = "Medium",
            Description         =
                $"SQL Server XML functions found in {d.AffectedObjectCount} object(s). " +
                $"Snowflake does not support SQL/XML; parsing and serialisation logic must be " +
                $"re-implemented using VARIANT and semi-structured data functions.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "TRY...CATCH Block" => new RiskDriver
        {
            Name                = "SQL Server Error Handling (TRY/CATCH)",
            Severity            = "Medium",
            Description         =
                $"TRY/CATCH blocks found in {d.AffectedObjectCount} object(s). " +
                $"Snowflake's exception model differs; each block requires adaptation or replacement " +
                $"with Snowflake-compatible error handling.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "RAISERROR/THROW" => new RiskDriver
        {
            Name                = "Custom Error Raising (RAISERROR/THROW)",
            Severity            = "Medium",
            Description         =
                $"Custom error-raising patterns found in {d.AffectedObjectCount} object(s). " +
                $"RAISERROR and THROW have no Snowflake equivalents; error propagation logic " +
                $"must be redesigned for the target platform.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "Temp Table Usage" => new RiskDriver
        {
            Name                = "Temporary Table Usage",
            Severity            = "Medium",
            Description         =
                $"Temporary tables used in {d.AffectedObjectCount} object(s). " +
                $"Snowflake transient tables and CTEs are suitable replacements, but session-scoped " +
                $"state patterns require careful conversion.",
            AffectedObjectCount = d.AffectedObjectCount,
        },

        "CLR EXTERNAL NAME" => null,  // handled separately above

        _ => d.MigrationImpact is "High" or "Medium"
            ? new RiskDriver
              {
                  Name                = d.RuleName,
                  Severity            = d.MigrationImpact,
                  Description         = $"{d.RuleName} detected in {d.AffectedObjectCount} object(s). {d.Description}",
                  AffectedObjectCount = d.AffectedObjectCount,
              }
            : null,
    };

    /// <summary>
    /// Named rules get a fixed Severity and the "Compatibility" category. "CLR EXTERNAL NAME"
    /// yields null because the structural CLR finding covers it. Other rules produce a finding only
    /// for "High" impact (category "Compatibility") or "Medium" impact (category "Complexity").
    /// Each Detail embeds Breakdown for per-type counts. The id increment sits inside each object
    /// initializer, so it runs only for the chosen non-null arm.
    /// </summary>
    private static AssessmentFinding? BuildFindingFromDriver(ComplexityDriver d, ref int id) =>
        d.RuleName switch
        {
            "Cross-Database Reference" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "High",
                Title           = $"Cross-Database References Detected ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"Cross-database references were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). These patterns assume a multi-database SQL Server topology " +
                    $"that does not exist in Snowflake. Each reference must be replaced with a " +
                    $"data-sharing agreement, external table, or ETL pipeline.",
                AffectedObjects = [],
            },

            "Cursor Usage" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "High",
                Title           = $"Cursor-Based Processing Requires Set-Based Rewrite ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"Cursor-based row-by-row processing was found in {d.AffectedObjectCount} " +
                    $"object(s) ({Breakdown(d)}). Snowflake's execution engine is optimised for " +
                    $"set-based SQL. Each cursor must be rewritten; this typically requires logic " +
                    $"restructuring and carries elevated testing effort.",
                AffectedObjects = [],
            },

            "MERGE Statement" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "High",
                Title           = $"MERGE Statement Compatibility Requires Validation ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"MERGE statements were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). Snowflake supports MERGE but with semantic differences from " +
                    $"SQL Server, particularly around NOT MATCHED BY SOURCE clauses and multi-row handling. " +
                    $"Each statement requires individual validation.",
                AffectedObjects = [],
            },

            "Linked Server Access" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "High",
                Title           = $"Linked Server Access Patterns Require Redesign ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"Linked server queries were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). Snowflake has no equivalent of SQL Server linked servers. " +
                    $"Each dependency must be individually resolved using Snowflake data sharing, " +
                    $"external tables, or an ETL layer.",
                AffectedObjects = [],
            },

            "TRY...CATCH Block" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "Medium",
                Title           = $"SQL Server TRY/CATCH Error Handling Requires Adaptation ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"TRY/CATCH blocks were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). Snowflake's exception handling model differs from SQL Server. " +
                    $"Blocks used for transactional control or logging require redesign; simple error " +
                    $"suppression patterns may be simplified.",
                AffectedObjects = [],
            },

            "RAISERROR/THROW" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "Medium",
                Title           = $"Custom Error Raising via RAISERROR/THROW ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"RAISERROR and THROW statements were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). Snowflake does not support these constructs. Custom error " +
                    $"propagation logic must be reimplemented using Snowflake RAISE or application-level " +
                    $"error handling.",
                AffectedObjects = [],
            },

            "XML Processing" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "Medium",
                Title           = $"SQL Server XML Processing Logic Requires Rewrite ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"SQL Server XML functions were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). Snowflake does not support the SQL/XML standard. XML parsing " +
                    $"and serialisation must be reimplemented using Snowflake VARIANT, PARSE_JSON, " +
                    $"and semi-structured data functions.",
                AffectedObjects = [],
            },

            "Temp Table Usage" => new AssessmentFinding
            {
                FindingId       = $"F{id++:D3}",
                Category        = "Compatibility",
                Severity        = "Medium",
                Title           = $"Temporary Table Usage Identified ({d.AffectedObjectCount} Object(s))",
                Detail          =
                    $"Temporary table patterns were found in {d.AffectedObjectCount} object(s) " +
                    $"({Breakdown(d)}). SQL Server session-scoped #temp tables should be replaced with " +
                    $"Snowflake transient tables, CTEs, or staging objects. Cross-procedure temp table " +
                    $"passing patterns require particular attention.",
                AffectedObjects = [],
            },

            "CLR EXTERNAL NAME" => null,

            _ => d.MigrationImpact is "High" or "Medium"
                ? new AssessmentFinding
                  {
                      FindingId       = $"F{id++:D3}",
                      Category        = d.MigrationImpact == "High" ? "Compatibility" : "Complexity",
                      Severity        = d.MigrationImpact,
                      Title           = $"{d.RuleName} Detected ({d.AffectedObjectCount} Object(s))",
                      Detail          = $"{d.RuleName} was found in {d.AffectedObjectCount} object(s) ({Breakdown(d)}). {d.Description}",
                      AffectedObjects = [],
                  }
                : null,
        };

    /// <summary>
    /// Arms are tried top to bottom, and a when clause is evaluated only after its rule name
    /// matches. Cursor and MERGE share hasHighImpactPattern: the first of them in iteration order
    /// sets the flag and gets a recommendation, while a later one fails its guard, falls through to
    /// the discard arm and returns null. The two error-handling rules share one combined
    /// recommendation, and XML is limited to one. Cross-database, linked server and temp table
    /// rules have no guard, so each matching driver gets its own entry; unnamed rules get none.
    /// </summary>
    private static AssessmentRecommendation? BuildRecommendationFromDriver(
        ComplexityDriver d,
        ref int id,
        ref bool hasHighImpactPattern,
        ref bool hasErrorHandling,
        ref bool hasXmlPattern) =>
        d.RuleName switch
        {
            "Cross-Database Reference" => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Resolve Cross-Database Dependencies in a Pre-Migration Sprint",
                Detail            =
                    $"Identify all {d.AffectedObjectCount} object(s) referencing other databases and " +
                    $"map each dependency to its target Snowflake account or schema. Design a data-sharing " +
                    $"or ingestion strategy for each dependency before the main migration wave begins. " +
                    $"Unresolved cross-database references are the most common cause of migration delays.",
                RelatedFindingIds = [],
            },

            "Cursor Usage" when !HasAddedHighImpact(ref hasHighImpactPattern) => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Rewrite Cursor Logic Using Set-Based SQL Patterns",
                Detail            =
                    $"All {d.AffectedObjectCount} object(s) containing cursor-based logic require " +
                    $"rewriting as set-based SQL. Engage Snowflake-experienced SQL engineers for this " +
                    $"work. Validate functional equivalence through regression tests — cursor rewrites " +
                    $"are prone to subtle correctness issues with edge cases.",
                RelatedFindingIds = [],
            },

            "MERGE Statement" when !HasAddedHighImpact(ref hasHighImpactPattern) => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Validate Each MERGE Statement Against Snowflake Semantics",
                Detail            =
                    $"Review all {d.AffectedObjectCount} MERGE statement(s) individually. " +
                    $"Pay particular attention to NOT MATCHED BY SOURCE clauses, multi-row targets, " +
                    $"and WHEN conditions. Run a proof-of-concept conversion on the most complex MERGE " +
                    $"before committing to the full migration approach.",
                RelatedFindingIds = [],
            },

            "Linked Server Access" => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "High",
                Title             = "Replace Linked Server Access with Snowflake Data Sharing or ETL",
                Detail            =
                    $"{d.AffectedObjectCount} object(s) use linked server queries. For each " +
                    $"dependency, determine whether the source data can be accessed through Snowflake " +
                    $"data sharing, replicated via an ETL pipeline, or loaded as an external table. " +
                    $"Document the data access contract before migration.",
                RelatedFindingIds = [],
            },

            "RAISERROR/THROW" or "TRY...CATCH Block" when !HasAddedErrorHandling(ref hasErrorHandling) =>
                new AssessmentRecommendation
                {
                    RecommendationId  = $"R{id++:D3}",
                    Priority          = "Medium",
                    Title             = "Validate Error-Handling Conversion Patterns Through Proof-of-Concept",
                    Detail            =
                        "TRY/CATCH and RAISERROR/THROW patterns require adaptation for Snowflake's " +
                        "exception model. Establish a conversion pattern in a proof-of-concept sprint " +
                        "before applying it across all affected objects. Document the Snowflake " +
                        "equivalent for each SQL Server error-handling construct used.",
                    RelatedFindingIds = [],
                },

            "XML Processing" when !HasAddedXml(ref hasXmlPattern) => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "Medium",
                Title             = "Rewrite XML Processing Logic Using Snowflake Semi-Structured Functions",
                Detail            =
                    $"{d.AffectedObjectCount} object(s) use SQL Server XML functions. " +
                    $"Map each XML operation to its Snowflake semi-structured equivalent " +
                    $"(PARSE_JSON, OBJECT_CONSTRUCT, FLATTEN, etc.). If the XML schema is complex, " +
                    $"consider converting XML payloads to JSON as a migration pre-step.",
                RelatedFindingIds = [],
            },

            "Temp Table Usage" => new AssessmentRecommendation
            {
                RecommendationId  = $"R{id++:D3}",
                Priority          = "Medium",
                Title             = "Replace Temporary Tables with Snowflake-Native Constructs",
                Detail            =
                    $"{d.AffectedObjectCount} object(s) use temporary tables. Evaluate each usage " +
                    $"and replace with a CTE where possible; use transient or staging tables where " +
                    $"intermediate persistence is required. Avoid patterns that rely on cross-procedure " +
                    $"temp table visibility, which is not supported in Snowflake.",
                RelatedFindingIds = [],
            },

            "CLR EXTERNAL NAME" => null,  // handled by the CLR rule

            _ => null,
        };

    // ------------------------------------------------------------------ //
    // Utility helpers
    // ------------------------------------------------------------------ //

    private static string Breakdown(ComplexityDriver d)
    {
        // Builds a comma-separated count per object type, listing procedures, views and functions
        // in that order and skipping counts that are not positive.
        var parts = new List<string>();
        // The plural "s" is dropped only for exactly 1. For example, 3 procedures, 1 view and 0
        // functions give "3 procedures, 1 view".
        if (d.AffectedProcedures > 0)
            parts.Add($"{d.AffectedProcedures} procedure{(d.AffectedProcedures != 1 ? "s" : "")}");
        if (d.AffectedViews > 0)
            parts.Add($"{d.AffectedViews} view{(d.AffectedViews != 1 ? "s" : "")}");
        if (d.AffectedFunctions > 0)
            parts.Add($"{d.AffectedFunctions} function{(d.AffectedFunctions != 1 ? "s" : "")}");
        // When no count is positive, the text falls back to "various objects", so the
        // parenthetical in finding text is never empty.
        return parts.Count > 0 ? string.Join(", ", parts) : "various objects";
    }

    // Single-emit guards for pattern-specific recommendations
    private static bool HasAddedHighImpact(ref bool flag)
    {
        // Returns the flag's prior value and leaves it true. The first call on a false flag
        // returns false, which lets the caller's negated when clause succeed; every later call
        // returns true.
        if (flag) return true;
        flag = true;
        return false;
    }

    /// <summary>
    /// Same test-and-set as HasAddedHighImpact, applied to the error-handling group.
    /// </summary>
    private static bool HasAddedErrorHandling(ref bool flag)
    {
        if (flag) return true;
        flag = true;
        return false;
    }

    /// <summary>
    /// Same test-and-set, applied to the XML group.
    /// </summary>
    private static bool HasAddedXml(ref bool flag)
    {
        if (flag) return true;
        flag = true;
        return false;
    }

    /// <summary>
    /// Maps impact text to a sort key. Matching is exact and case-sensitive, so "high" or any
    /// unrecognised value, including null, weighs 0 and sorts after "Low".
    /// </summary>
    private static int ImpactWeight(string impact) => impact switch
    {
        "High"   => 3,
        "Medium" => 2,
        "Low"    => 1,
        _        => 0,
    };
}
