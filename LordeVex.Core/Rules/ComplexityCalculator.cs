using LordeVex.Core.Models;

namespace LordeVex.Core.Rules;

/// <summary>
/// Calculator that evaluates SQL definitions against all complexity rules.
/// Thresholds: &lt;20 = Low, 20..49 = Medium, ≥50 = High.
/// </summary>
public class ComplexityCalculator
{
    /// <summary>
    /// List order sets the order of entries in RuleScores. Every rule is always scored, so a rule
    /// that finds nothing still appears with 0.
    /// </summary>
    private readonly List<IComplexityRule> _rules;

    /// <summary>
    /// Thresholds are inclusive lower bounds: a score of 20 is Medium and 50 is High.
    /// </summary>
    private const int LowThreshold = ScoringConstants.ComplexityLowThreshold;
    private const int HighThreshold = ScoringConstants.ComplexityHighThreshold;

    public ComplexityCalculator()
    {
        _rules =
        [
            new CursorUsageRule(),        // 10 pts per match
            new TempTableRule(),          // 5 pts per match
            new MergeStatementRule(),     // 15 pts per match
            new TryCatchBlockRule(),      // 5 pts per match
            new CrossDatabaseReferenceRule(), // 10 pts per unique reference
            new RaiserrorThrowRule(),     // 8 pts per match
            new XmlUsageRule(),           // 6.7 pts per match
            new LinkedServerUsageRule(),  // 20 pts per match
            new ClrExternalNameRule()     // 25 pts per match
        ];
    }

    /// <summary>
    /// Calculates complexity for a SQL definition.
    /// </summary>
    /// <param name="definition">SQL text to evaluate.</param>
    /// <returns>Complexity result with score and level.</returns>
    public ComplexityResult CalculateComplexity(string definition)
    {
        var result = new ComplexityResult();
        var ruleScores = new Dictionary<string, int>();

        foreach (var rule in _rules)
        {
            var score = rule.CalculateScore(definition);
            ruleScores[rule.RuleName] = score;
            result.TotalScore += score;
        }

        result.RuleScores = ruleScores;
        result.Level = DetermineComplexityLevel(result.TotalScore);

        return result;
    }

    /// <summary>
    /// Encrypted modules get a fixed "Encrypted module" entry worth HighThreshold (50), which alone
    /// is enough to reach High.
    /// </summary>
    public ComplexityResult CalculateComplexity(string definition, bool isEncrypted, bool dbHasLinkedServers, ClrObjectCounts clrObjects)
    {
        var result = CalculateComplexity(definition);
        if (isEncrypted)
        {
            result.RuleScores["Encrypted module"] = HighThreshold;
        }
        // The total is re-summed from the dictionary so the added entry counts. For example, a
        // 10-point body plus 50 gives 60, which is High.
        result.TotalScore = result.RuleScores.Values.Sum();
        result.Level = DetermineComplexityLevel(result.TotalScore);
        return result;
    }

    /// <summary>
    /// 19 is Low, 20 and 49 are Medium, and 50 is High.
    /// </summary>
    private static ComplexityLevel DetermineComplexityLevel(int totalScore)
    {
        if (totalScore < LowThreshold)
        {
            return ComplexityLevel.Low;
        }

        if (totalScore < HighThreshold)
        {
            return ComplexityLevel.Medium;
        }

        return ComplexityLevel.High;
    }
}
