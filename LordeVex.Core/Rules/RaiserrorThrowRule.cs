using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects RAISERROR or THROW statements used for explicit error raising.
/// Scores 8 points per match.
/// Uses case-insensitive word-boundary match on RAISERROR and THROW.
/// </summary>
public class RaiserrorThrowRule : IComplexityRule
{
    public string RuleName => "RAISERROR/THROW";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        return Regex.Matches(definition, @"\bRAISERROR\b|\bTHROW\b",
            RegexOptions.IgnoreCase).Count * 8;
    }
}
