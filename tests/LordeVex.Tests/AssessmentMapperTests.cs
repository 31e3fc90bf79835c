/*
 * Checks the mapper that turns a scanned database into an assessment: summary score and level,
 * risk, key findings, drivers, findings, recommendations, object list, inventory and effort
 * workstreams. SampleDatabase builds its objects by passing literal definitions through one shared
 * calculator, so the asserted scores and driver names depend on the calculator's rule weights as
 * well as on the mapper. The statistics block is filled in by hand to agree with those objects,
 * since the tests supply it directly. The other cases cover effort overheads and multipliers, the
 * cap for small databases, and an empty database.
 */
using LordeVex.Core.Models;
using LordeVex.Core.Rules;
using LordeVex.Core.Services;

namespace LordeVex.Tests;

public class AssessmentMapperTests
{
    /// <summary>
    /// One calculator scores every fixture definition in this class, and its rule weights fix the
    /// numbers asserted below.
    /// </summary>
    private static readonly ComplexityCalculator Calculator = new();

    /// <summary>
    /// Two tables, a Low view (FOR XML), a Medium procedure (cursor and MERGE) and a High encrypted
    /// function, with the statistics the scanner computes for them.
    /// </summary>
    private static DatabaseInfo SampleDatabase()
    {
        var db = new DatabaseInfo();
        // Only Customer has indexes and constraints, which gives the inventory two indexes and one
        // constraint; the row counts 100 and 50 make the 150 total.
        db.Tables.Add(new TableInfo { Schema = "dbo", Table = "Customer", RowCount = 100, Indexes = ["PK_Customer", "IX_Name"], Constraints = ["PK_Customer"] });
        db.Tables.Add(new TableInfo { Schema = "sales", Table = "Order", RowCount = 50 });
        // A single FOR XML scores well under 20, so this view falls in the Low band.
        db.Views.Add(new ViewInfo { SchemaName = "dbo", ViewName = "vCustomer", Complexity = Calculator.CalculateComplexity("SELECT * FROM dbo.Customer FOR XML PATH") });
        // Cursor 10 plus MERGE 15 gives 25, inside the 20 to 49 Medium band.
        db.Procedures.Add(new ProcedureInfo { SchemaName = "dbo", ProcedureName = "LoadOrders", Complexity = Calculator.CalculateComplexity("DECLARE c CURSOR FOR SELECT 1; MERGE dbo.T USING s ON 1 = 1") });
        // An empty body with the encrypted flag set scores only the 50-point Encrypted module
        // rule, which is already High.
        db.Functions.Add(new FunctionInfo { SchemaName = "dbo", FunctionName = "fnSecret", IsEncrypted = true, Complexity = Calculator.CalculateComplexity(string.Empty, true, false, db.ClrObjects) });
        // One object per level, each a third, to agree with the three scored objects above.
        db.ComplexityStatistics = new ComplexityStatistics
        {
            TotalObjects = 3, LowComplexityCount = 1, MediumComplexityCount = 1, HighComplexityCount = 1,
            LowComplexityPercentage = 100.0 / 3, MediumComplexityPercentage = 100.0 / 3, HighComplexityPercentage = 100.0 / 3
        };
        return db;
    }

    [Fact]
    public void Maps_a_scanned_database_to_an_assessment()
    {
        // GeneratedBy and DatabaseName reach the metadata and source sections that are checked
        // below.
        var context = new ScanContext { ServerName = "srv", DatabaseName = "Sales", GeneratedBy = "lordevex-cli" };

        var result = new AssessmentMapper().Map(SampleDatabase(), context);

        // 31.7 distribution + 10 peak + 5 encrypted blocker + 10 concentration.
        Assert.Equal(57, result.Summary.MigrationComplexityScore);
        // An overall score of 57 is still Medium, so the overall bands differ from the per-object
        // cut-off of 50 for High.
        Assert.Equal("Medium", result.Summary.OverallComplexity);
        Assert.Equal("Medium", result.Risk.OverallRiskLevel);
        Assert.Equal("lordevex-cli", result.Metadata.GeneratedBy);
        Assert.Equal("Sales", result.Source.DatabaseName);

        // Findings come in a fixed order: encrypted objects, MERGE, cursors, then the share
        // figure, where 33.3% is 100/3 shown to one decimal place.
        Assert.Equal(4, result.Summary.KeyFindings.Count);
        Assert.StartsWith("1 encrypted object(s)", result.Summary.KeyFindings[0]);
        Assert.StartsWith("SQL Server MERGE statements", result.Summary.KeyFindings[1]);
        Assert.StartsWith("Cursor-based", result.Summary.KeyFindings[2]);
        Assert.Contains("33.3%", result.Summary.KeyFindings[3]);

        // Only the four rules that scored appear as drivers, not the zero-valued rules the
        // calculator also returns.
        Assert.Equal(["MERGE Statement", "Cursor Usage", "Encrypted module", "XML Processing"],
            result.Complexity.TopDrivers.Select(d => d.RuleName));
        // Risk drivers rename the same rules and add a database-level Encrypted Objects entry
        // after them.
        Assert.Equal(["MERGE Statement Semantics", "Cursor-Based Processing", "Encrypted module", "XML Processing Logic", "Encrypted Objects"],
            result.Risk.RiskDrivers.Select(r => r.Name));
        // Six findings are numbered in sequence from F001, with the encrypted-object finding
        // first.
        Assert.Equal(["F001", "F002", "F003", "F004", "F005", "F006"], result.Findings.Select(f => f.FindingId));
        Assert.Equal("Encrypted Objects Cannot Be Statically Analysed", result.Findings[0].Title);
        // Cursor and MERGE share one recommendation: the first in driver order wins.
        Assert.Equal(["R001", "R002", "R003", "R004"], result.Recommendations.Select(r => r.RecommendationId));
        Assert.Equal("Validate Each MERGE Statement Against Snowflake Semantics", result.Recommendations[0].Title);

        // Tables come first, then views, procedures and functions, each in insertion order.
        Assert.Equal(["Table", "Table", "View", "Procedure", "Function"], result.Objects.Select(o => o.ObjectType));
        // Tables carry no complexity, so their entry is null rather than an empty result.
        Assert.Null(result.Objects[0].Complexity);
        // A procedure's own drivers follow the calculator's rule order, cursor before MERGE, which
        // is the reverse of the database-wide ranking.
        Assert.Equal(["Cursor Usage", "MERGE Statement"], result.Objects[3].Complexity!.Drivers);

        Assert.Equal(2, result.Inventory.TableCount);
        Assert.Equal(2, result.Inventory.IndexCount);
        Assert.Equal(1, result.Inventory.ConstraintCount);
        // 2 tables + 1 view + 1 procedure + 1 function = 5.
        Assert.Equal(5, result.Inventory.TotalObjectCount);
        Assert.Equal(150, result.Inventory.TotalRowCount);

        // Seven workstreams are expected even though this fixture has no CLR or linked servers;
        // 8.1 is the expected minimum across them.
        Assert.Equal(7, result.Loe.Workstreams.Count);
        Assert.Equal(8.1, result.Loe.TotalMinDays);
        // Procedure 2.5 x cursor 1.5 x MERGE 1.25, plus the encrypted function 4.0 x 1.5.
        Assert.Equal(10.7, result.Loe.Workstreams.Single(w => w.Workstream == "SPs and UDFs").MaxDays);
        // Workstream values are rounded (4.6875 + 6.0 = 10.6875 is reported as 10.7), so the total
        // is compared with their sum only to one decimal place.
        Assert.Equal(result.Loe.TotalMaxDays, result.Loe.Workstreams.Sum(w => w.MaxDays), 1);
    }

    [Fact]
    public void Effort_adds_the_linked_server_and_clr_overheads_and_the_cursor_multiplier()
    {
        // Linked servers and one CLR procedure each add a fixed overhead range that does not
        // depend on any scanned object.
        var db = new DatabaseInfo { HasLinkedServers = true, ClrObjects = new ClrObjectCounts { Procedures = 1 } };
        db.Procedures.Add(new ProcedureInfo { SchemaName = "dbo", ProcedureName = "p", Complexity = Calculator.CalculateComplexity("DECLARE c CURSOR FOR SELECT 1") });
        // A lone cursor scores 10, which is Low, matching the statistics given here.
        db.ComplexityStatistics = new ComplexityStatistics { TotalObjects = 1, LowComplexityCount = 1, LowComplexityPercentage = 100 };

        var workstreams = new AssessmentMapper().Map(db, new ScanContext()).Loe.Workstreams;

        var overheads = workstreams.Single(w => w.Workstream == "DB-Level Overheads");
        Assert.Equal((5.0, 13.0), (overheads.MinDays, overheads.MaxDays));   // linked server 3-8, CLR 2-5
        // The cursor multiplier raises only the maximum: 1.0 × 1.5 = 1.5, while the minimum stays
        // at 0.5.
        var procedures = workstreams.Single(w => w.Workstream == "SPs and UDFs");
        Assert.Equal((0.5, 1.5), (procedures.MinDays, procedures.MaxDays));   // Low 0.5-1.0, cursor x1.5
    }

    [Fact]
    public void A_small_database_without_blockers_stays_low()
    {
        var db = new DatabaseInfo();
        // Ten CURSOR tokens at 10 each score 100 on a single object.
        db.Procedures.Add(new ProcedureInfo { SchemaName = "dbo", ProcedureName = "p", Complexity = Calculator.CalculateComplexity(string.Concat(Enumerable.Repeat("CURSOR ", 10))) });
        db.ComplexityStatistics = new ComplexityStatistics { TotalObjects = 1, HighComplexityCount = 1, HighComplexityPercentage = 100 };

        var result = new AssessmentMapper().Map(db, new ScanContext());

        // 50 distribution + 20 peak would be High; fewer than five objects caps it below Medium.
        Assert.Equal(29, result.Summary.MigrationComplexityScore);
        // The level is taken from the capped score, not from the uncapped 70.
        Assert.Equal("Low", result.Summary.OverallComplexity);
    }

    [Fact]
    public void An_empty_database_scores_zero_with_the_fallback_finding()
    {
        // An empty DatabaseInfo with a default ScanContext drives every section down its empty
        // path.
        var result = new AssessmentMapper().Map(new DatabaseInfo(), new ScanContext());

        Assert.Equal(0, result.Summary.MigrationComplexityScore);
        // With no blockers, a single fallback line replaces the key findings, and the detailed
        // Findings list stays empty.
        Assert.StartsWith("No critical migration blockers", Assert.Single(result.Summary.KeyFindings));
        Assert.Empty(result.Findings);
        Assert.Equal(5.0, result.Loe.TotalMaxDays);   // infrastructure only
    }
}
