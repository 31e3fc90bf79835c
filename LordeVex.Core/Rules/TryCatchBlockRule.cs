using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects BEGIN TRY or BEGIN CATCH blocks.
/// Scores 5 points per match.
/// Uses case-insensitive word-boundary match.
/// </summary>
public class TryCatchBlockRule : IComplexityRule
{
    public string RuleName => "TRY...CATCH Block";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // BEGIN TRY and BEGIN CATCH each count, so one full TRY...CATCH block adds 10. END TRY and
        // END CATCH are not matched.
        return Regex.Matches(definition, @"\bBEGIN\s+(TRY|CATCH)\b",
            RegexOptions.IgnoreCase).Count * 5;
    }
}
