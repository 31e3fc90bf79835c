using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects MERGE T-SQL keyword usage in SQL definitions.
/// Scores 15 points per match.
/// </summary>
public class MergeStatementRule : IComplexityRule
{
    public string RuleName => "MERGE Statement";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        return Regex.Matches(definition, @"\bMERGE\b",
            RegexOptions.IgnoreCase).Count * 15;
    }
}
