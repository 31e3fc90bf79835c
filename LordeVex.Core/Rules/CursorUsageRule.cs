using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects cursor usage in SQL definitions.
/// Scores 10 points per match.
/// </summary>
public class CursorUsageRule : IComplexityRule
{
    public string RuleName => "Cursor Usage";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // Whole-word match, so CURSOR inside a longer identifier is ignored. Each mention of the
        // word adds 10, so one cursor referenced several times counts several times.
        return Regex.Matches(definition, @"\bCURSOR\b",
            RegexOptions.IgnoreCase).Count * 10;
    }
}
