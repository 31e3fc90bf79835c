/*
 * Turns an assessment into engineer-day ranges. Tables are priced per count; views, procedures and
 * functions are priced per complexity level and scaled by rule multipliers; CLR-backed objects get
 * their own workstream; database-wide risk drivers add fixed overheads. Conversion work is the sum
 * of the table, view, business-logic and CLR ranges. Testing is a fraction of that conversion sum
 * only, while overheads and infrastructure are added unscaled. Every sub-calculation rounds to one
 * decimal before the totals add up and round again, and nothing here keeps state between calls.
 */
using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;

namespace LordeVex.Core.Rules;

/// <summary>
/// Computes a phased Level of Effort (LoE) estimate from an <see cref="AssessmentResult"/>.
/// All thresholds and day weights come from <see cref="ScoringOptions"/> (section "scoring"),
/// so the LoE model can be tuned without recompiling. Each call to <see cref="Calculate(AssessmentResult, ScoringOptions)"/>
/// is a pure function of its inputs.
/// </summary>
public static class LoeCalculator
{
    /// <summary>
    /// Calculates a phased LoE estimate using default scoring options.
    /// </summary>
    public static LoeEstimate Calculate(AssessmentResult assessment)
        => Calculate(assessment, new ScoringOptions());

    /// <summary>
    /// Calculates a phased LoE estimate from a completed assessment, applying the supplied scoring options.
    /// </summary>
    /// <param name="assessment">The assessment result to derive effort from. Must not be <see langword="null"/>.</param>
    /// <param name="opts">Scoring options controlling thresholds and day weights.</param>
    /// <returns>A <see cref="LoeEstimate"/> with per-workstream and total engineer-day ranges.</returns>
    public static LoeEstimate Calculate(AssessmentResult assessment, ScoringOptions opts)
    {
        // A null assessment throws, but null options fall back to defaults, so a null opts behaves
        // like the single-argument overload.
        ArgumentNullException.ThrowIfNull(assessment);
        opts ??= new ScoringOptions();

        var (schemaMin, schemaMax) = CalcSchemaWorkstream(assessment, opts);
        var (viewMin, viewMax) = CalcQueryWorkstream(assessment, opts);
        var (spMin, spMax) = CalcBusinessLogicWorkstream(assessment, opts);
        var (clrMin, clrMax) = CalcClrWorkstream(assessment, opts);
        var (overheadMin, overheadMax) = CalcDbOverheads(assessment, opts);

        // Overheads stay out of this sum, so the testing percentage is never applied to them.
        double conversionMin = schemaMin + viewMin + spMin + clrMin;
        double conversionMax = schemaMax + viewMax + spMax + clrMax;

        // For example, conversion of 10 to 14 days with a factor of 0.25 gives testing of 2.5 to
        // 3.5 days. With 2 to 3 overhead days and infrastructure of 5 to 8, the totals come to
        // 19.5 and 28.5.
        var testMin = Math.Round(conversionMin * opts.TestingOverheadFactor, 1);
        var testMax = Math.Round(conversionMax * opts.TestingOverheadFactor, 1);
        var infraMin = opts.InfrastructureMinDays;
        var infraMax = opts.InfrastructureMaxDays;

        var totalMin = Math.Round(conversionMin + overheadMin + testMin + infraMin, 1);
        var totalMax = Math.Round(conversionMax + overheadMax + testMax + infraMax, 1);

        // Callers receive the workstreams in this order. The Testing note prints the factor times
        // 100 with no decimals, so 0.25 shows as "25%".
        var workstreams = new List<LoeWorkstreamEstimate>
        {
            Ws("Schema Migration", schemaMin, schemaMax, "DDL conversion for tables"),
            Ws("Views", viewMin, viewMax, "SQL dialect translation for views"),
            Ws("SPs and UDFs", spMin, spMax, "Stored procedures and functions"),
            Ws("CLR Rewrites", clrMin, clrMax, "CLR objects rewritten as Snowflake UDFs"),
            Ws("DB-Level Overheads", overheadMin, overheadMax, "Linked servers, CLR assembly setup, encrypted-object review"),
            Ws("Testing & Validation", testMin, testMax, $"{opts.TestingOverheadFactor * 100:0}% of object effort"),
            Ws("Infrastructure & Setup", infraMin, infraMax, "Snowflake provisioning, pipelines, connectivity"),
        };

        // The database score only picks the wording in Assumptions and changes no day figure. The
        // high threshold is tested first, so a score at or above it reads "significant" whatever
        // the medium threshold is.
        var score = assessment.Summary.MigrationComplexityScore;
        var sizeLabel = score >= opts.DatabaseComplexityHighThreshold ? "significant"
                       : score >= opts.DatabaseComplexityMediumThreshold ? "moderate"
                       : "low";

        return new LoeEstimate
        {
            TotalMinDays = totalMin,
            TotalMaxDays = totalMax,
            Workstreams = workstreams,
            Assumptions = $"Estimates assume {sizeLabel} migration effort. " +
                          $"1 engineer-day = 8 hours. Testing overhead is {opts.TestingOverheadFactor * 100:0}% of object conversion effort. " +
                          "CLR rewrites assume JavaScript/Python UDF target. Table effort is count-based (column-level scoring not yet implemented)."
        };
    }

    // Per-workstream calculators

    private static (double min, double max) CalcSchemaWorkstream(AssessmentResult a, ScoringOptions opts)
    {
        // Each table costs the same range whatever its columns or complexity.
        var tableCount = a.Inventory.TableCount;
        return (
            Math.Round(tableCount * opts.TablePerObjectMinDays, 1),
            Math.Round(tableCount * opts.TablePerObjectMaxDays, 1)
        );
    }

    private static (double min, double max) CalcQueryWorkstream(AssessmentResult a, ScoringOptions opts)
    {
        double min = 0, max = 0;
        foreach (var obj in a.Objects.Where(o => o.ObjectType == "View"))
        {
            // An object with no complexity result is priced at the Low rate with no multipliers.
            var (bMin, bMax) = BaseEffort("View", obj.Complexity?.Level ?? ComplexityLevel.Low, opts);
            var (mMin, mMax) = RuleMultipliers(obj, opts);
            min += bMin * mMin;
            max += bMax * mMax;
        }
        return (Math.Round(min, 1), Math.Round(max, 1));
    }

    private static (double min, double max) CalcBusinessLogicWorkstream(AssessmentResult a, ScoringOptions opts)
    {
        double min = 0, max = 0;
        foreach (var obj in a.Objects.Where(o => o.ObjectType is "Procedure" or "Function"))
        {
            // Procedures and functions carrying the CLR driver are skipped here and priced by
            // CalcClrWorkstream instead, which keeps each one counted in only one of the two
            // workstreams.
            if (obj.Complexity?.Drivers.Contains("CLR EXTERNAL NAME") == true)
            {
                continue;
            }
            var (bMin, bMax) = BaseEffort(obj.ObjectType, obj.Complexity?.Level ?? ComplexityLevel.Low, opts);
            var (mMin, mMax) = RuleMultipliers(obj, opts);
            min += bMin * mMin;
            max += bMax * mMax;
        }
        return (Math.Round(min, 1), Math.Round(max, 1));
    }

    private static (double min, double max) CalcClrWorkstream(AssessmentResult a, ScoringOptions opts)
    {
        double min = 0, max = 0;
        // Objects are selected by driver alone, not by object type. The filter guarantees that
        // Complexity is non-null, which the null-forgiving access below relies on.
        foreach (var obj in a.Objects.Where(o => o.Complexity?.Drivers.Contains("CLR EXTERNAL NAME") == true))
        {
            // A CLR object that is neither a View nor a Function falls through BaseEffort to
            // procedure rates.
            var (bMin, bMax) = BaseEffort(obj.ObjectType, obj.Complexity!.Level, opts);
            var (mMin, mMax) = RuleMultipliers(obj, opts);
            min += bMin * mMin;
            max += bMax * mMax;
        }
        return (Math.Round(min, 1), Math.Round(max, 1));
    }

    private static (double min, double max) CalcDbOverheads(AssessmentResult a, ScoringOptions opts)
    {
        double min = 0, max = 0;

        // Each risk driver adds its range once when present under that exact name, whatever the
        // number of linked servers, assemblies or encrypted objects. A null Risk adds nothing.
        if (a.Risk?.RiskDrivers.Any(r => r.Name == "Linked Server Integration") == true)
        {
            min += opts.LinkedServerOverheadMinDays;
            max += opts.LinkedServerOverheadMaxDays;
        }

        if (a.Risk?.RiskDrivers.Any(r => r.Name == "CLR Assembly Dependencies") == true)
        {
            min += opts.ClrAssemblyOverheadMinDaysEach;
            max += opts.ClrAssemblyOverheadMaxDaysEach;
        }

        if (a.Risk?.RiskDrivers.Any(r => r.Name == "Encrypted Objects") == true)
        {
            min += opts.EncryptedReviewOverheadMinDays;
            max += opts.EncryptedReviewOverheadMaxDays;
        }

        return (Math.Round(min, 1), Math.Round(max, 1));
    }

    /// <summary>
    /// Any object type other than View or Function takes procedure rates, and any level other than
    /// Low or Medium takes the High pair.
    /// </summary>
    private static (double min, double max) BaseEffort(string objectType, ComplexityLevel level, ScoringOptions opts)
        => objectType switch
        {
            "View" => level switch
            {
                ComplexityLevel.Low => (opts.ViewLowMinDays, opts.ViewLowMaxDays),
                ComplexityLevel.Medium => (opts.ViewMediumMinDays, opts.ViewMediumMaxDays),
                _ => (opts.ViewHighMinDays, opts.ViewHighMaxDays)
            },
            "Function" => level switch
            {
                ComplexityLevel.Low => (opts.FunctionLowMinDays, opts.FunctionLowMaxDays),
                ComplexityLevel.Medium => (opts.FunctionMediumMinDays, opts.FunctionMediumMaxDays),
                _ => (opts.FunctionHighMinDays, opts.FunctionHighMaxDays)
            },
            _ => level switch // Procedure
            {
                ComplexityLevel.Low => (opts.ProcedureLowMinDays, opts.ProcedureLowMaxDays),
                ComplexityLevel.Medium => (opts.ProcedureMediumMinDays, opts.ProcedureMediumMaxDays),
                _ => (opts.ProcedureHighMinDays, opts.ProcedureHighMaxDays)
            }
        };

    private static (double min, double max) RuleMultipliers(AssessmentObject obj, ScoringOptions opts)
    {
        // Driver names must match the rule names recorded in the complexity result, such as
        // "Cursor Usage". A missing Complexity means no multipliers apply.
        var drivers = obj.Complexity?.Drivers ?? [];
        // Multipliers compound and only widen the upper bound. With a cursor multiplier of 1.5 and
        // a MERGE multiplier of 1.2, a base range of 2 to 4 days becomes 2 to 7.2.
        double max = 1.0;

        if (drivers.Contains("CLR EXTERNAL NAME")) max *= opts.ClrExternalNameMultiplier;
        if (drivers.Contains("Encrypted module")) max *= opts.EncryptedMultiplier;
        if (drivers.Contains("Cursor Usage")) max *= opts.CursorMultiplier;
        if (drivers.Contains("MERGE Statement")) max *= opts.MergeMultiplier;
        if (drivers.Contains("Cross-Database Reference")) max *= opts.CrossDatabaseMultiplier;

        return (1, max);
    }

    /// <summary>
    /// Builds one workstream row; notes are optional and default to null.
    /// </summary>
    private static LoeWorkstreamEstimate Ws(string name, double min, double max, string? notes = null) =>
        new() { Workstream = name, MinDays = min, MaxDays = max, Notes = notes };
}
