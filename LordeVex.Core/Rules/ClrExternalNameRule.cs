using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects CLR objects assigned EXTERNAL NAME.
/// Scores 25 points per match.
/// Uses case-insensitive word-boundary match on EXTERNAL NAME.
/// </summary>
public class ClrExternalNameRule : IComplexityRule
{
    public string RuleName => "CLR EXTERNAL NAME";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // Each occurrence adds 25. The gap between EXTERNAL and NAME may be any run of whitespace,
        // including a newline. Blank or null input scores 0.
        return Regex.Matches(definition, @"\bEXTERNAL\s+NAME\b",
            RegexOptions.IgnoreCase).Count * 25;
    }
}
