using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects linked server invocations such as OPENQUERY and OPENDATASOURCE.
/// Scores 20 points per match.
/// Uses case-insensitive word-boundary matches.
/// </summary>
public class LinkedServerUsageRule : IComplexityRule
{
    public string RuleName => "Linked Server Access";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // OPENROWSET is counted as well. Each occurrence of any of the three keywords adds 20, so
        // two OPENQUERY calls give 40.
        return Regex.Matches(definition, @"\bOPENQUERY\b|\bOPENDATASOURCE\b|\bOPENROWSET\b",
            RegexOptions.IgnoreCase).Count * 20;
    }
}
