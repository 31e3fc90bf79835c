using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects references to objects using database-qualified/four-part names.
/// Scores 10 points per unique reference match.
/// Uses compiled regex for three- and four-part dbo names, and double-dot shorthand names.
/// Deduplicates by match index position.
/// </summary>
public class CrossDatabaseReferenceRule : IComplexityRule
{
    public string RuleName => "Cross-Database Reference";

    private static readonly Regex FourPartPattern = new(
        @"\[?\w+\]?\.\[?\w+\]?\.\[?\w+\]?\.\[?\w+\]?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex ThreePartDboPattern = new(
        @"\[?\w+\]?\.\[?dbo\]?\.\[?\w+\]?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Double-dot shorthand: db..table or [db]..[table] — defaults to dbo schema.
    /// </summary>
    private static readonly Regex DoubleDotPattern = new(
        @"\[?\w+\]?\.\.\[?\w+\]?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // Matches are keyed by start index, so a name found by several patterns at the same
        // position counts once, and a dbo name inside a four-part name is part of that name.
        // The same name written at two positions counts twice.
        var matchIndices = new HashSet<int>();
        var fourPartMatches = FourPartPattern.Matches(definition);

        foreach (Match match in fourPartMatches)
        {
            matchIndices.Add(match.Index);
        }

        foreach (Match match in ThreePartDboPattern.Matches(definition))
        {
            if (!fourPartMatches.Any(m => match.Index >= m.Index && match.Index < m.Index + m.Length))
            {
                matchIndices.Add(match.Index);
            }
        }

        foreach (Match match in DoubleDotPattern.Matches(definition))
        {
            matchIndices.Add(match.Index);
        }

        // For example, a.dbo.b.c matched by both the four-part and dbo patterns at one index adds
        // 10, not 20, and so does srv.db.dbo.t, whose dbo match starts at db.
        return matchIndices.Count * 10;
    }
}
