/*
 * Checks the rule-based complexity calculator: the points each named rule gives a definition,
 * their total, and the level bands that split at 20 and 50. The first case hits every rule at once
 * and expects a total of 102. The theory pins the band edges at 19/20 and 49/50, and the other
 * cases cover four-part names and the encrypted flag.
 */
using LordeVex.Core.Models;
using LordeVex.Core.Rules;

namespace LordeVex.Tests;

public class ComplexityCalculatorTests
{
    private readonly ComplexityCalculator _calculator = new();

    [Fact]
    public void Scores_each_rule_of_a_definition_and_sums_them()
    {
        const string definition = """
            DECLARE c CURSOR FOR SELECT id FROM dbo.T;
            CREATE TABLE ##g (id int);
            SELECT a INTO #t FROM OtherDb.dbo.Customers;
            MERGE dbo.T AS t USING #t AS s ON t.id = s.id WHEN MATCHED THEN DELETE;
            BEGIN TRY SELECT 1; END TRY BEGIN CATCH THROW; END CATCH
            RAISERROR('x', 16, 1);
            SELECT * FROM OPENQUERY(Remote, 'SELECT 1') FOR XML PATH;
            """;

        var result = _calculator.CalculateComplexity(definition);

        Assert.Equal(10, result.RuleScores["Cursor Usage"]);
        Assert.Equal(15, result.RuleScores["Temp Table Usage"]);   // ## counts under "#" and "##", plus SELECT INTO #
        Assert.Equal(15, result.RuleScores["MERGE Statement"]);
        Assert.Equal(10, result.RuleScores["TRY...CATCH Block"]);
        Assert.Equal(10, result.RuleScores["Cross-Database Reference"]);
        Assert.Equal(16, result.RuleScores["RAISERROR/THROW"]);
        Assert.Equal(6, result.RuleScores["XML Processing"]);
        // OPENQUERY alone gives the linked-server rule 20.
        Assert.Equal(20, result.RuleScores["Linked Server Access"]);
        Assert.Equal(0, result.RuleScores["CLR EXTERNAL NAME"]);
        // Rules are reported even at zero, as CLR EXTERNAL NAME shows, giving nine entries.
        Assert.Equal(9, result.RuleScores.Count);
        // 10 + 15 + 15 + 10 + 10 + 16 + 6 + 20 + 0 = 102.
        Assert.Equal(102, result.TotalScore);
        Assert.Equal(ComplexityLevel.High, result.Level);
    }

    /// <summary>
    /// Two cursors at 10 each reach exactly 20. Two EXTERNAL NAME clauses at 25 each reach exactly
    /// 50. One clause plus THROW, XML and a cursor stops at 49, which leaves THROW at 8 and, in the
    /// first row, the temp table at 5 (5 + 8 + 6 = 19).
    /// </summary>
    [Theory]
    [InlineData("CREATE TABLE #t (a int); THROW; XML", 19, ComplexityLevel.Low)]
    [InlineData("CURSOR CURSOR", 20, ComplexityLevel.Medium)]
    [InlineData("EXTERNAL NAME a.b.c THROW XML CURSOR", 49, ComplexityLevel.Medium)]
    [InlineData("EXTERNAL NAME a.b.c EXTERNAL NAME a.b.c", 50, ComplexityLevel.High)]
    public void Levels_change_at_20_and_50(string definition, int score, ComplexityLevel level)
    {
        var result = _calculator.CalculateComplexity(definition);

        Assert.Equal(score, result.TotalScore);
        Assert.Equal(level, result.Level);
    }

    [Fact]
    public void A_four_part_linked_server_name_counts_as_one_reference()
    {
        var result = _calculator.CalculateComplexity("SELECT * FROM Srv.OtherDb.dbo.Customers; SELECT * FROM [Srv].[Db].[dbo].[T]");

        // Each four-part name counts once at 10, giving 20 rather than several partial matches.
        Assert.Equal(20, result.RuleScores["Cross-Database Reference"]);
    }

    [Fact]
    public void An_encrypted_module_is_high_on_its_own()
    {
        // An empty body with the encrypted flag scores only the Encrypted module rule, which sits
        // exactly at the High threshold.
        var result = _calculator.CalculateComplexity(string.Empty, true, false, new ClrObjectCounts());

        Assert.Equal(50, result.RuleScores["Encrypted module"]);
        Assert.Equal(50, result.TotalScore);
        Assert.Equal(ComplexityLevel.High, result.Level);
    }
}
